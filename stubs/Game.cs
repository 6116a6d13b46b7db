// Stand-in for the game's own classes and its audio engine, which can't be had here: only the
// members that src/ and the example call, each doing the plain work its name and callers imply.
// Methods that src/ hooks run the attached hooks first (see Hooks.cs). Trails and sounds are
// recorded (TrailManager.Snapshots, EventInstance.Started), not drawn or played.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Celeste.Mod.UI;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Monocle;

namespace FMOD.Studio {
    public class EventInstance {
        public readonly string Path;
        public bool Started;

        public EventInstance(string path) {
            Path = path;
        }
    }
}

namespace Celeste {
    /// <summary>An entity as a map gives it: its name, ID, position and attribute values.</summary>
    public class EntityData {
        public string Name;
        public int ID;
        public Vector2 Position;
        public Dictionary<string, object> Values = new();

        public bool Has(string key) => Values.ContainsKey(key);

        public int Int(string key) => Get<int>(key);

        public float Float(string key) => Get<float>(key);

        public bool Bool(string key) => Get<bool>(key);

        public string String(string key) => Get<string>(key);

        /// <summary>Six hex digits, '#' optional; absent gives the default colour.</summary>
        public Color HexColor(string key) {
            string hex = String(key)?.TrimStart('#');
            if (string.IsNullOrEmpty(hex))
                return default;
            int rgb = Convert.ToInt32(hex, 16);
            return new Color(rgb >> 16 & 255, rgb >> 8 & 255, rgb & 255);
        }

        private T Get<T>(string key) {
            return Values.TryGetValue(key, out object value) ? (T) Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : default;
        }
    }

    public record struct EntityID(string Level, int ID) {
        /// <summary>"level:id".</summary>
        public string Key {
            get => $"{Level}:{ID}";
            set {
                int split = value.LastIndexOf(':');
                Level = value[..split];
                ID = int.Parse(value[(split + 1)..]);
            }
        }

        public override string ToString() => Key;
    }

    public class Player : Entity {
        public enum IntroTypes { Respawn }

        public readonly Leader Leader = new();
        public readonly PlayerHair Hair = new();
        public bool InControl = true;
        /// <summary>Set by the host while the player stands on safe ground; followed berries then collect.</summary>
        public bool OnSafeGround;
        public Vector2 Speed;

        public Player(Vector2 position) : base(position) {
            Add(Leader);
            Add(Hair);
            for (int i = 0; i < 5; i++)
                Hair.Nodes.Add(position);
        }

        public override void Added(Scene scene) {
            base.Added(scene);
            if (scene is Level)
                Everest.Events.Player.Spawn(this);
        }

        public override void Update() {
            base.Update();
            UpdateHair(true);
            Hair.AfterUpdate();
        }

        /// <summary>Speed away from the given point.</summary>
        public void PointBounce(Vector2 from) {
            Speed = Calc.SafeNormalize(Center - from, -Vector2.UnitY) * 220f;
        }

        public void UpdateHair(bool applyGravity) {
            On.Celeste.Player.UpdateHairChain((self, gravity) => self.PlainUpdateHair(gravity))(this, applyGravity);
        }

        private void PlainUpdateHair(bool applyGravity) {
            if (!applyGravity)
                return;
            for (int i = 1; i < Hair.Nodes.Count; i++)
                Hair.Nodes[i] += Vector2.UnitY * 60f * Engine.DeltaTime;
        }

        /// <summary>
        /// In this stub the direction and both flags are ignored, and the plain body always removes
        /// the player and adds a dead body. The game's Die returns null without killing when the
        /// Invincible assist is on and evenIfInvincible is false.
        /// </summary>
        public PlayerDeadBody Die(Vector2 direction, bool evenIfInvincible = false, bool registerDeathInStats = true) {
            return On.Celeste.Player.DieChain((self, dir, even, register) => self.PlainDie())(this, direction, evenIfInvincible, registerDeathInStats);
        }

        private PlayerDeadBody PlainDie() {
            Scene scene = Scene;
            RemoveSelf();
            PlayerDeadBody body = new() { Position = Position };
            scene.Add(body);
            return body;
        }
    }

    public class PlayerDeadBody : Entity { }

    public class PlayerHair : Component {
        public readonly List<Vector2> Nodes = new();

        public PlayerHair() : base(true, true) { }

        public void AfterUpdate() {
            On.Celeste.PlayerHair.AfterUpdateChain(self => self.PlainAfterUpdate())(this);
        }

        /// <summary>The first node sits at the player; each next one is pulled to within 3 px of the one before.</summary>
        private void PlainAfterUpdate() {
            if (Nodes.Count == 0)
                return;
            Nodes[0] = Entity.Position;
            for (int i = 1; i < Nodes.Count; i++) {
                Vector2 apart = Nodes[i] - Nodes[i - 1];
                if (apart.Length() > 3f)
                    Nodes[i] = Nodes[i - 1] + Vector2.Normalize(apart) * 3f;
            }
        }
    }

    public class Leader : Component {
        public static List<Strawberry> storedBerries = new();
        public static List<Vector2> storedOffsets = new();

        public readonly List<Follower> Followers = new();
        /// <summary>The entity's recent positions, newest first.</summary>
        public readonly List<Vector2> PastPoints = new();

        public Leader() : base(true, false) { }

        public void GainFollower(Follower follower) {
            follower.Leader?.LoseFollower(follower);
            Followers.Add(follower);
            follower.Leader = this;
        }

        public void LoseFollower(Follower follower) {
            Followers.Remove(follower);
            follower.Leader = null;
        }

        public override void Update() {
            PastPoints.Insert(0, Entity.Position);
            if (PastPoints.Count > 50)
                PastPoints.RemoveAt(50);
        }

        /// <summary>Moves the leader's strawberries, with their offsets from it, into the stored lists.</summary>
        public static void StoreStrawberries(Leader leader) {
            foreach (Follower follower in leader.Followers.ToArray()) {
                if (follower.Entity is Strawberry berry) {
                    storedBerries.Add(berry);
                    storedOffsets.Add(berry.Position - leader.Entity.Position);
                    leader.LoseFollower(follower);
                }
            }
        }

        /// <summary>Gives the stored strawberries to the leader, at its position plus their offsets.</summary>
        public static void RestoreStrawberries(Leader leader) {
            Scene scene = leader.Entity.Scene;
            for (int i = 0; i < storedBerries.Count; i++) {
                Strawberry berry = storedBerries[i];
                berry.Position = leader.Entity.Position + storedOffsets[i];
                if (berry.Scene != scene)
                    scene.Add(berry);
                leader.GainFollower(berry.Follower);
            }
        }
    }

    public class Follower : Component {
        public Leader Leader;

        public Follower() : base(true, false) { }

        public bool HasLeader => Leader != null;

        public int FollowIndex => Leader?.Followers.IndexOf(this) ?? -1;

        public override void Update() {
            On.Celeste.Follower.UpdateChain(self => self.PlainUpdate())(this);
        }

        /// <summary>Moves the entity toward the leader's past point for its place in the line.</summary>
        private void PlainUpdate() {
            if (Leader == null || Leader.PastPoints.Count == 0)
                return;
            Vector2 target = Leader.PastPoints[Math.Min((FollowIndex + 1) * 5, Leader.PastPoints.Count - 1)];
            Entity.Position = Calc.Approach(Entity.Position, target, 4f);
        }

        public override void EntityRemoved(Scene scene) => Leader?.LoseFollower(this);
    }

    public class Strawberry : Entity, IStrawberry {
        public EntityID ID;
        public bool Golden;
        public bool Moon;
        public bool collected;
        public readonly Follower Follower = new();
        private float collectTimer;

        public Strawberry(EntityData data, Vector2 offset, EntityID gid) : base(data.Position + offset) {
            ID = gid;
            Golden = data.Bool("golden");
            Moon = data.Bool("moon");
            Add(Follower);
        }

        /// <summary>The player touched the berry: its leader gains it.</summary>
        public void OnPlayer(Player player) {
            On.Celeste.Strawberry.OnPlayerChain((self, p) => self.PlainOnPlayer(p))(this, player);
        }

        private void PlainOnPlayer(Player player) {
            if (!collected && !Follower.HasLeader)
                player.Leader.GainFollower(Follower);
        }

        public override void Update() {
            On.Celeste.Strawberry.UpdateChain(self => self.PlainUpdate())(this);
        }

        /// <summary>Followed by a player on safe ground for 0.15 s, the berry collects itself.</summary>
        private void PlainUpdate() {
            base.Update();
            if (!collected && Follower.Leader?.Entity is Player { OnSafeGround: true }) {
                collectTimer += Engine.DeltaTime;
                if (collectTimer >= 0.15f)
                    OnCollect();
            }
            else {
                collectTimer = 0f;
            }
        }

        public void OnCollect() {
            On.Celeste.Strawberry.OnCollectChain(self => self.PlainOnCollect())(this);
        }

        private void PlainOnCollect() {
            collected = true;
            SceneAs<Level>().Session.Strawberries.Add(ID);
            Follower.Leader?.LoseFollower(Follower);
            Audio.Play("event:/game/general/strawberry_get", Position);
            RemoveSelf();
        }
    }

    public class StrawberrySeed : Entity {
        public readonly Follower Follower = new();
        /// <summary>Counts down while the seed follows; at zero the seed pops.</summary>
        public float canLoseTimer = 0.5f;

        public StrawberrySeed() {
            Add(Follower);
        }

        public override void Update() {
            On.Celeste.StrawberrySeed.UpdateChain(self => self.PlainUpdate())(this);
        }

        private void PlainUpdate() {
            base.Update();
            if (!Follower.HasLeader)
                return;
            canLoseTimer -= Engine.DeltaTime;
            if (canLoseTimer <= 0f)
                Follower.Leader.LoseFollower(Follower);
        }
    }

    public class Key : Entity { }

    public class TheoCrystal : Entity { }

    public class Glider : Entity { }

    public class Holdable : Component {
        /// <summary>Set by the host while something holds the entity.</summary>
        public Entity Holder;

        public Holdable() : base(true, false) { }

        public bool IsHeld => Holder != null;

        public override void Update() {
            On.Celeste.Holdable.UpdateChain(self => self.PlainUpdate())(this);
        }

        private void PlainUpdate() {
            if (IsHeld)
                Entity.Position = Holder.Position;
        }
    }

    public class HeartGem : Entity {
        public bool Collected;
        public readonly Wiggler moveWiggler = new();
        public readonly Wiggler ScaleWiggler = new();
        public Vector2 moveWiggleDir;

        public HeartGem() {
            Add(moveWiggler);
            Add(ScaleWiggler);
        }

        /// <summary>
        /// In this stub collecting only marks the gem and the session and removes the gem. The
        /// game's Collect also runs its collect sequence.
        /// </summary>
        public void Collect(Player player) {
            On.Celeste.HeartGem.CollectChain((self, p) => self.PlainCollect())(this, player);
        }

        private void PlainCollect() {
            Collected = true;
            SceneAs<Level>().Session.HeartGem = true;
            RemoveSelf();
        }
    }

    public class Level : Scene {
        public Session Session = new();

        /// <summary>Collects every berry the player carries, then marks the session complete.</summary>
        public void RegisterAreaComplete() {
            On.Celeste.Level.RegisterAreaCompleteChain(self => self.PlainRegisterAreaComplete())(this);
        }

        private void PlainRegisterAreaComplete() {
            Player player = Tracker.GetEntity<Player>();
            foreach (Follower follower in player?.Leader.Followers.ToArray() ?? Array.Empty<Follower>()) {
                if (follower.Entity is Strawberry berry)
                    berry.OnCollect();
            }
            Session.Completed = true;
        }

        /// <summary>
        /// Both arguments are ignored and no room content is loaded in this stub. The game's
        /// LoadLevel builds the room's entities and places the player by the intro type.
        /// </summary>
        public void LoadLevel(Player.IntroTypes playerIntro, bool isFromLoader = false) {
            On.Celeste.Level.LoadLevelChain((self, intro, fromLoader) => self.PlainLoadLevel())(this, playerIntro, isFromLoader);
        }

        /// <summary>Adds a Player at the respawn point when the level has none.</summary>
        private void PlainLoadLevel() {
            if (Tracker.GetEntity<Player>() == null)
                Add(new Player(Session.RespawnPoint ?? Vector2.Zero));
        }

        /// <summary>
        /// The loader's part: makes the entity whose [CustomEntity] names data.Name, through its
        /// (EntityData, Vector2, EntityID) constructor or else its (EntityData, Vector2) one, and adds it.
        /// </summary>
        public Entity LoadCustomEntity(EntityData data, Vector2 offset) {
            Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(assembly => assembly.GetTypes())
                .First(t => t.GetCustomAttribute<CustomEntityAttribute>()?.IDs.Contains(data.Name) == true);
            ConstructorInfo withID = type.GetConstructor(new[] { typeof(EntityData), typeof(Vector2), typeof(EntityID) });
            Entity entity = (Entity) (withID != null
                ? withID.Invoke(new object[] { data, offset, new EntityID(Session.Level, data.ID) })
                : Activator.CreateInstance(type, data, offset));
            Add(entity);
            return entity;
        }
    }

    public class Session {
        public string Level;
        public Vector2? RespawnPoint;
        public HashSet<EntityID> DoNotLoad = new();
        public HashSet<EntityID> Strawberries = new();
        public MapData MapData = new();
        public bool HeartGem;
        public bool Completed;
        private readonly HashSet<string> flags = new();

        public bool GetFlag(string flag) => flags.Contains(flag);

        public void SetFlag(string flag, bool setTo = true) {
            if (setTo)
                flags.Add(flag);
            else
                flags.Remove(flag);
        }
    }

    public class MapData {
        public MapMeta Meta = new();
    }

    public class MapMeta {
        public bool? HeartIsEnd;
    }

    public struct Assists {
        public bool Invincible;
    }

    public class SaveData {
        public static SaveData Instance = new();

        public Assists Assists;
        /// <summary>The completed sessions, each with its berries.</summary>
        public readonly List<Session> Completions = new();

        public void RegisterCompletion(Session session) => Completions.Add(session);
    }

    /// <summary>The host calls OnEnter and OnLeave as the player walks in and out.</summary>
    public class Trigger : Entity {
        public Trigger(EntityData data, Vector2 offset) : base(data.Position + offset) { }

        public virtual void OnEnter(Player player) { }

        public virtual void OnLeave(Player player) { }
    }

    public class TouchSwitch : Entity {
        public TouchSwitch(Vector2 position) : base(position) { }
    }

    /// <summary>Stands in for the trails drawn on screen: each one is a recorded snapshot.</summary>
    public static class TrailManager {
        public static readonly List<(Entity Entity, Vector2 Position, Color Color)> Snapshots = new();

        public static void Add(Entity entity, Color color) => Snapshots.Add((entity, entity.Position, color));
    }

    public static class Audio {
        public static EventInstance CreateInstance(string path, Vector2? position = null) {
            return On.Celeste.Audio.CreateInstanceChain((p, at) => new EventInstance(p))(path, position);
        }

        /// <summary>Creates the instance and starts it; a null instance has nothing to start.</summary>
        public static EventInstance Play(string path, Vector2 position) {
            EventInstance instance = CreateInstance(path, position);
            if (instance != null)
                instance.Started = true;
            return instance;
        }
    }

    /// <summary>The mod's Dialog/English.txt (`KEY= text` lines, `#` comments), read as the loader would.</summary>
    public static class Dialog {
        private static Dictionary<string, string> texts;

        public static string Clean(string key) {
            texts ??= File.ReadLines(Path.Combine(AppContext.BaseDirectory, "Dialog", "English.txt"))
                .Where(line => line.Contains('=') && !line.TrimStart().StartsWith('#'))
                .Select(line => line.Split('=', 2))
                .ToDictionary(pair => pair[0].Trim(), pair => pair[1].Trim(), StringComparer.OrdinalIgnoreCase);
            return texts.TryGetValue(key, out string text) ? text : key;
        }
    }

    public class TextMenu {
        public readonly List<Item> Items = new();

        public TextMenu Add(Item item) {
            Items.Add(item);
            return this;
        }

        public class Item {
            public string Label;
            public bool Disabled;

            /// <summary>Puts a description right after this item in the menu.</summary>
            public Item AddDescription(TextMenu menu, string text) => InsertDescription(menu.Items, text);

            /// <summary>Puts a description right after this item in the submenu.</summary>
            public Item AddDescription(TextMenuExt.SubMenu subMenu, TextMenu menu, string text) => InsertDescription(subMenu.Items, text);

            private Item InsertDescription(List<Item> items, string text) {
                items.Insert(items.IndexOf(this) + 1, new Description { Label = text });
                return this;
            }
        }

        public class Description : Item { }

        public class SubHeader : Item {
            public SubHeader(string title, bool topPadding = true) {
                Label = title;
            }
        }

        public class Option<T> : Item {
            public readonly List<(string Label, T Value)> Values = new();
            public int Index;
            public Color UnselectedColor = Color.White;
            private Action<T> onValueChange;

            public Option(string label) {
                Label = label;
            }

            public Option<T> Change(Action<T> action) {
                onValueChange = action;
                return this;
            }

            /// <summary>The host moves the option left (-1) or right (+1); the change action gets the new value.</summary>
            public void Move(int direction) {
                Index = Math.Clamp(Index + direction, 0, Values.Count - 1);
                onValueChange?.Invoke(Values[Index].Value);
            }
        }

        public class OnOff : Option<bool> {
            public OnOff(string label, bool on) : base(label) {
                Values.Add(("OFF", false));
                Values.Add(("ON", true));
                Index = on ? 1 : 0;
            }
        }

        public class Slider : Option<int> {
            public Slider(string label, Func<int, string> values, int min, int max, int value) : base(label) {
                for (int i = min; i <= max; i++)
                    Values.Add((values(i), i));
                Index = value - min;
            }
        }
    }
}
