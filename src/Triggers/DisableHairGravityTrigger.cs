/*
 * Sets the session's StopHairFall flag to this trigger's "enable" value whenever the player
 * enters. It has no leave handling, so the value persists after the player exits.
 */
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;

namespace Celeste.Mod.FollowerAddons.Triggers {
    [CustomEntity("FollowerAddons/DisableHairGravityTrigger")]
    public class DisableHairGravityTrigger : Trigger {
        private bool enable;

        public DisableHairGravityTrigger(EntityData data, Vector2 offset) : base(data, offset) {
            enable = data.Bool("enable");
        }

        public override void OnEnter(Player player) {
            base.OnEnter(player);
            if (enable) {
                FollowerAddonsModule.Session.StopHairFall = true;
            } else {
                FollowerAddonsModule.Session.StopHairFall = false;
            }
        }
    }
}
