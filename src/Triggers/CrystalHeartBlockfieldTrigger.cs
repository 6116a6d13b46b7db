/*
 * On entry, sets the session's StopHeartCollect flag to this trigger's "enable" value. With
 * resetOnLeave, leaving sets the opposite value.
 */
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;

namespace Celeste.Mod.FollowerAddons.Triggers {
    [CustomEntity("FollowerAddons/CrystalHeartBlockfieldTrigger")]
    public class CrystalHeartBlockfieldTrigger : Trigger {
        private bool enable;
        private bool resetOnLeave;

        public CrystalHeartBlockfieldTrigger(EntityData data, Vector2 offset) : base(data, offset) {
            enable = data.Bool("enable");
            resetOnLeave = data.Bool("resetOnLeave");
        }

        public override void OnEnter(Player player) {
            base.OnEnter(player);
            if (enable) {
                FollowerAddonsModule.Session.StopHeartCollect = true;
            } else {
                FollowerAddonsModule.Session.StopHeartCollect = false;
            }
            
        }

        public override void OnLeave(Player player) {
            base.OnLeave(player);
            // The reset writes the inverse of enable, not whatever the flag held before entry.
            // With overlapping triggers, the most recent write wins.
            if (resetOnLeave) {
                if (enable) {
                    FollowerAddonsModule.Session.StopHeartCollect = false;
                } else {
                    FollowerAddonsModule.Session.StopHeartCollect = true;
                }
            }
        }
    }
}
