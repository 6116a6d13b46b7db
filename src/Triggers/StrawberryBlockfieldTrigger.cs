/*
 * On entry, sets the session's StopCollect flag from triggerOn and its KeepOnDeath flag from
 * keepOnDeath. With resetOnLeave, leaving inverts StopCollect and clears KeepOnDeath, but only if
 * this trigger had set it.
 */
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;

namespace Celeste.Mod.FollowerAddons.Triggers {
    [CustomEntity("FollowerAddons/StrawberryBlockfieldTrigger")]
    public class StrawberryBlockfieldTrigger : Trigger {
        private bool keepOnDeath;
        private bool triggerOn;
        private bool resetOnLeave;

        public StrawberryBlockfieldTrigger(EntityData data, Vector2 offset) : base(data, offset) {
            keepOnDeath = data.Bool("keepOnDeath");
            triggerOn = data.Bool("triggerOn");
            resetOnLeave = data.Bool("resetOnLeave");
        }

        public override void OnEnter(Player player) {
            base.OnEnter(player);
            if (triggerOn) {
                FollowerAddonsModule.Session.StopCollect = true;
            } else {
                FollowerAddonsModule.Session.StopCollect = false;
            }
            // Written on every entry, so a trigger with keepOnDeath off clears a value another
            // trigger set.
            if (keepOnDeath) {
                FollowerAddonsModule.Session.KeepOnDeath = true;
            } else {
                FollowerAddonsModule.Session.KeepOnDeath = false;
            }
        }

        public override void OnLeave(Player player) {
            base.OnLeave(player);
            if (resetOnLeave) {
                if (triggerOn) {
                    FollowerAddonsModule.Session.StopCollect = false;
                } else {
                    FollowerAddonsModule.Session.StopCollect = true;
                }
                // A trigger with keepOnDeath off leaves the flag alone on leave, so leaving never
                // turns KeepOnDeath on.
                if (keepOnDeath) {
                    FollowerAddonsModule.Session.KeepOnDeath = false;
                }
            }
        }
    }
}
