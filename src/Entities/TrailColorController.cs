/*
 * Carries a colour and a list of entity type names read from map data. It draws and updates
 * nothing itself and exposes both publicly for other code to read.
 */
using Microsoft.Xna.Framework;
using System;
using Monocle;
using Celeste.Mod.Entities;

namespace Celeste.Mod.FollowerAddons.Entities {
    [CustomEntity("FollowerAddons/TrailColorController")]
    public class TrailColorController : Entity {
		
		public Color color;

		private string entities;

		public string[] entitiesSplit;

        private bool global;

        public TrailColorController(EntityData data, Vector2 offset) : base(data.Position + offset) {
			this.entities = data.String("entities");
            this.entitiesSplit = string.Format(entities).Split(";");
			this.color = data.HexColor("color");
			this.global = data.Bool("global");
            // A global tag keeps it in the scene across room transitions.
            if (global){
				Tag += Tags.Global;
			}
		}

    }
}
