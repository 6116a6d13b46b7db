/*
 * On entry, writes the session's holdable size multiplier and always-sized flag from map data.
 * With resetOnLeave, leaving puts the multiplier back to 1 and sets the flag to the inverse of
 * alwaysScale.
 */
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;

namespace Celeste.Mod.FollowerAddons.Triggers {
    [CustomEntity("FollowerAddons/HoldableSizeTrigger")]
    public class HoldableSizeTrigger : Trigger {

        private float sizeMult;
        private bool resetOnLeave;
        private bool alwaysScale;

        public HoldableSizeTrigger(EntityData data, Vector2 offset) : base(data, offset) {
            // The multiplier is taken unclamped, so 0 or a negative map value goes straight into
            // the session.
            sizeMult = data.Float("sizeMult");
            resetOnLeave = data.Bool("resetOnLeave");
            // Without an alwaysScale key in the placed entity, the field keeps its default of
            // false.
            if (data.Has("alwaysScale")) {
                alwaysScale = data.Bool("alwaysScale");
            }
        }

        public override void OnEnter(Player player) {
            base.OnEnter(player);
            FollowerAddonsModule.Session.HoldableSizeOverride = sizeMult;
            FollowerAddonsModule.Session.HoldablesAlwaysSized = alwaysScale;
        }

        public override void OnLeave(Player player) {
            base.OnLeave(player);
            if (resetOnLeave) {
                FollowerAddonsModule.Session.HoldableSizeOverride = 1;
                FollowerAddonsModule.Session.HoldablesAlwaysSized = !alwaysScale;
            }
        }
    }
}
