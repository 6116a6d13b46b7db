/*
 * Each frame, draws a coloured outline around the Sprite of every level entity whose class name
 * appears in a semicolon-separated list from the map. The colour, the outline offset and a global
 * flag also come from map data.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;
using Celeste.Mod.Entities;

namespace Celeste.Mod.FollowerAddons.Entities {
    [CustomEntity("FollowerAddons/EntityOutliner")]
    public class EntityOutliner : Entity {
		
		private Color color;
		
		private string entities;

		private string[] entitiesSplit;

        private bool global;

		private int drawOffset;
		
		public EntityOutliner(EntityData data, Vector2 offset) : base(data.Position + offset) {
			this.entities = data.String("entities");
            // An empty list splits into one empty name, which no type name matches, so nothing is
            // outlined.
            this.entitiesSplit = string.Format(entities).Split(";");
			this.color = data.HexColor("color");
			this.global = data.Bool("global");
			this.drawOffset = data.Int("offset");
            if (global){
				Tag += Tags.Global;
			}
		}

        public override void Render() {
            for (int i = 0; i < entitiesSplit.Length; i++) {
                foreach (Entity entity in SceneAs<Level>().Entities){
                    // Compares the class name without its namespace, and skips entities that have
                    // no Sprite.
                    if (entity.GetType().Name == entitiesSplit[i] && entity.Get<Sprite>() != null) {
                        entity.Get<Sprite>().DrawOutline(color, drawOffset);
                    }
                }
            }
            base.Render();
        }
    }
}
