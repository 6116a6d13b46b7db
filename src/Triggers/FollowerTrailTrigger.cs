/*
 * Turns follower trails on or off in the session when the player enters, according to triggerOn.
 * With resetOnLeave, leaving writes the opposite value.
 */
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;

namespace Celeste.Mod.FollowerAddons.Triggers {
    [CustomEntity("FollowerAddons/FollowerTrailTrigger")]
    public class FollowerTrailTrigger : Trigger {

        private bool triggerOn;
        private bool resetOnLeave;

        public FollowerTrailTrigger(EntityData data, Vector2 offset) : base(data, offset) {
            triggerOn = data.Bool("triggerOn");
            resetOnLeave = data.Bool("resetOnLeave");
        }

        public override void OnEnter(Player player) {
            base.OnEnter(player);
            if (triggerOn) {
                FollowerAddonsModule.Session.FollowerTrails = true;
            } else {
                FollowerAddonsModule.Session.FollowerTrails = false;
            }
        }

        public override void OnLeave(Player player) {
            // Writes the inverse of triggerOn rather than restoring the prior value. Unlike the
            // size triggers, the flag is changed before the base leave call.
            if (resetOnLeave) {
                if (triggerOn) {
                    FollowerAddonsModule.Session.FollowerTrails = false;
                } else {
                    FollowerAddonsModule.Session.FollowerTrails = true;
                }
            }
            base.OnLeave(player);
        }
    }
}
