/*
 * Switches holdable trails on or off in the session when the player enters, following triggerOn.
 * With resetOnLeave, leaving writes the opposite value.
 */
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;

namespace Celeste.Mod.FollowerAddons.Triggers {
    [CustomEntity("FollowerAddons/HoldableTrailTrigger")]
    public class HoldableTrailTrigger : Trigger {

        private bool triggerOn;
        private bool resetOnLeave;

        public HoldableTrailTrigger(EntityData data, Vector2 offset) : base(data, offset) {
            triggerOn = data.Bool("triggerOn");
            resetOnLeave = data.Bool("resetOnLeave");
        }

        public override void OnEnter(Player player) {
            base.OnEnter(player);
            if (triggerOn) {
                FollowerAddonsModule.Session.HoldableTrails = true;
            } else {
                FollowerAddonsModule.Session.HoldableTrails = false;
            }
        }

        public override void OnLeave(Player player) {
            // Writes the inverse of triggerOn rather than restoring the earlier value, and does so
            // before the base leave call runs.
            if (resetOnLeave) {
                if (triggerOn) {
                    FollowerAddonsModule.Session.HoldableTrails = false;
                } else {
                    FollowerAddonsModule.Session.HoldableTrails = true;
                }
            }
            base.OnLeave(player);
        }
    }
}
