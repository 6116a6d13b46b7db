/*
 * On entry, sets the session's follower size multiplier and always-sized flag from map data. With
 * resetOnLeave, leaving restores the multiplier to 1 and sets the flag to the inverse of
 * alwaysScale.
 */
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;

namespace Celeste.Mod.FollowerAddons.Triggers {
    [CustomEntity("FollowerAddons/FollowerSizeTrigger")]
    public class FollowerSizeTrigger : Trigger {

        private float sizeMult;
        private bool resetOnLeave;
        private bool alwaysScale;

        public FollowerSizeTrigger(EntityData data, Vector2 offset) : base(data, offset) {
            // No clamping is applied: any float from the map, including 0 or a negative value, is
            // written as is.
            sizeMult = data.Float("sizeMult");
            resetOnLeave = data.Bool("resetOnLeave");
            // alwaysScale stays false when the placed entity has no alwaysScale key.
            if (data.Has("alwaysScale")) {
                alwaysScale = data.Bool("alwaysScale");
            }
        }

        public override void OnEnter(Player player) {
            base.OnEnter(player);
            FollowerAddonsModule.Session.FollowerSizeOverride = sizeMult;
            FollowerAddonsModule.Session.FollowersAlwaysSized = alwaysScale;
        }

        public override void OnLeave(Player player) {
            base.OnLeave(player);
            if (resetOnLeave) {
                FollowerAddonsModule.Session.FollowerSizeOverride = 1;
                FollowerAddonsModule.Session.FollowersAlwaysSized = !alwaysScale;
            }
        }
    }
}
