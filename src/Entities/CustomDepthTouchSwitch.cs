/*
 * A stock touch switch whose depth, set after the base constructor runs, comes from the map's
 * "depth" value.
 */
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;

namespace Celeste.Mod.FollowerAddons.Entities {
    [CustomEntity("FollowerAddons/CustomDepthTouchSwitch")]
    public class CustomDepthTouchSwitch : TouchSwitch {
        public CustomDepthTouchSwitch(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Depth = data.Int("depth");
        }
    }
}
