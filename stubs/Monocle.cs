// Stand-in for the game's engine library, which can't be had here: only the members that src/ and
// the example call, written from those calls. Rendering draws nothing; an outline is recorded in
// GraphicsComponent.Outlines instead.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle;

public static class Engine {
    /// <summary>Seconds of the current frame; the host may set it.</summary>
    public static float DeltaTime = 1f / 60f;
}

public static class Tags {
    public const int Global = 1;
}

public class Component {
    public Entity Entity;
    public bool Active;
    public bool Visible;

    public Component(bool active, bool visible) {
        Active = active;
        Visible = visible;
    }

    public T EntityAs<T>() where T : Entity => Entity as T;

    public void RemoveSelf() => Entity?.Remove(this);

    public virtual void Update() { }

    public virtual void Render() { }

    /// <summary>Called when the entity that holds this component leaves its scene.</summary>
    public virtual void EntityRemoved(Scene scene) { }
}

public class ComponentList : List<Component> {
    public IEnumerable<T> GetAll<T>() where T : Component => this.OfType<T>();
}

public class Entity {
    public Vector2 Position;
    public int Depth;
    public int Tag;
    public Scene Scene;
    public readonly ComponentList Components = new();

    public Entity() { }

    public Entity(Vector2 position) {
        Position = position;
    }

    public Vector2 Center => Position;

    public T Get<T>() where T : Component => Components.GetAll<T>().FirstOrDefault();

    public void Add(Component component) {
        component.Entity = this;
        Components.Add(component);
    }

    public void Remove(Component component) {
        Components.Remove(component);
        component.Entity = null;
    }

    public T SceneAs<T>() where T : Scene => Scene as T;

    public void RemoveSelf() => Scene?.Remove(this);

    public virtual void Added(Scene scene) {
        Scene = scene;
    }

    public virtual void Update() {
        foreach (Component component in Components.ToArray()) {
            if (component.Active && component.Entity == this)
                component.Update();
        }
    }

    public virtual void Render() {
        foreach (Component component in Components.ToArray()) {
            if (component.Visible)
                component.Render();
        }
    }
}

public class EntityList : List<Entity> {
    public List<T> FindAll<T>() where T : Entity => this.OfType<T>().ToList();

    public T FindFirst<T>() where T : Entity => this.OfType<T>().FirstOrDefault();
}

public class Tracker {
    private readonly Scene scene;

    public Tracker(Scene scene) {
        this.scene = scene;
    }

    public T GetEntity<T>() where T : Entity => scene.Entities.FindFirst<T>();
}

public class Scene {
    public readonly EntityList Entities = new();
    public readonly Tracker Tracker;
    public float TimeActive;

    public Scene() {
        Tracker = new Tracker(this);
    }

    public void Add(Entity entity) {
        Entities.Add(entity);
        entity.Added(this);
    }

    public void Remove(Entity entity) {
        if (!Entities.Remove(entity))
            return;
        entity.Scene = null;
        foreach (Component component in entity.Components.ToArray())
            component.EntityRemoved(this);
    }

    /// <summary>True on the frame in which TimeActive crosses a multiple of the interval.</summary>
    public bool OnInterval(float interval) {
        return (int) ((TimeActive - Engine.DeltaTime) / interval) < (int) (TimeActive / interval);
    }

    /// <summary>Updates a copy of the entity list, so entities may leave during the update.</summary>
    public virtual void Update() {
        TimeActive += Engine.DeltaTime;
        foreach (Entity entity in Entities.ToArray()) {
            if (entity.Scene == this)
                entity.Update();
        }
    }

    public void Render() {
        foreach (Entity entity in Entities.ToArray())
            entity.Render();
    }
}

/// <summary>Image and Sprite share this: a Scale, and an outline that is recorded, not drawn.</summary>
public class GraphicsComponent : Component {
    public static readonly List<(GraphicsComponent Component, Color Color, int Offset)> Outlines = new();

    public Vector2 Scale = Vector2.One;

    public GraphicsComponent() : base(false, true) { }

    public void DrawOutline(Color color, int offset) => Outlines.Add((this, color, offset));
}

public class Image : GraphicsComponent { }

public class Sprite : GraphicsComponent { }

public static class Calc {
    public static Random Random = new();

    /// <summary>Moves each axis toward the target by at most maxMove.</summary>
    public static Vector2 Approach(Vector2 value, Vector2 target, float maxMove) {
        return new Vector2(Approach(value.X, target.X, maxMove), Approach(value.Y, target.Y, maxMove));
    }

    public static float Approach(float value, float target, float maxMove) {
        return value > target ? Math.Max(value - maxMove, target) : Math.Min(value + maxMove, target);
    }

    public static int Min(int a, int b) => Math.Min(a, b);

    public static Vector2 SafeNormalize(Vector2 vector) => SafeNormalize(vector, Vector2.Zero);

    public static Vector2 SafeNormalize(Vector2 vector, Vector2 ifZero) {
        return vector == Vector2.Zero ? ifZero : Vector2.Normalize(vector);
    }

    public static float ClampedMap(float value, float min, float max, float newMin, float newMax) {
        return MathHelper.Clamp((value - min) / (max - min), 0f, 1f) * (newMax - newMin) + newMin;
    }

    public static Vector2 Perpendicular(Vector2 vector) => new(-vector.Y, vector.X);

    public static T Choose<T>(this Random random, params T[] choices) => choices[random.Next(choices.Length)];
}

/// <summary>Runs its action once after the given time, then removes itself.</summary>
public class Alarm : Component {
    private float timeLeft;
    private readonly Action onComplete;

    private Alarm(float duration, Action onComplete) : base(true, false) {
        timeLeft = duration;
        this.onComplete = onComplete;
    }

    public static Alarm Set(Entity entity, float duration, Action onComplete) {
        Alarm alarm = new(duration, onComplete);
        entity.Add(alarm);
        return alarm;
    }

    public override void Update() {
        timeLeft -= Engine.DeltaTime;
        if (timeLeft <= 0f) {
            onComplete();
            RemoveSelf();
        }
    }
}

public static class Ease {
    public delegate float Easer(float t);

    public static readonly Easer SineOut = t => (float) Math.Sin(t * MathHelper.PiOver2);
}

public class Tween : Component {
    public enum TweenMode { Oneshot }

    public Action<Tween> OnUpdate;
    public float Eased;
    private Ease.Easer easer;
    private float duration;
    private float elapsed;

    private Tween() : base(false, false) { }

    /// <summary>Only Oneshot is used: the tween removes itself once done.</summary>
    public static Tween Create(TweenMode mode, Ease.Easer easer, float duration) {
        return new Tween { easer = easer, duration = duration };
    }

    public void Start() {
        elapsed = 0f;
        Active = true;
    }

    public override void Update() {
        elapsed += Engine.DeltaTime;
        float percent = duration <= 0f ? 1f : Math.Min(elapsed / duration, 1f);
        Eased = easer(percent);
        OnUpdate?.Invoke(this);
        if (percent >= 1f)
            RemoveSelf();
    }
}

public struct SimpleCurve {
    public Vector2 Begin;
    public Vector2 End;
    public Vector2 Control;

    public SimpleCurve(Vector2 begin, Vector2 end, Vector2 control) {
        Begin = begin;
        End = end;
        Control = control;
    }

    /// <summary>The quadratic curve from Begin to End, bent toward Control.</summary>
    public Vector2 GetPoint(float t) {
        float rest = 1f - t;
        return rest * rest * Begin + 2f * rest * t * Control + t * t * End;
    }
}

/// <summary>A short wiggle: Start sets it running for a moment, and Counter shows how much is left.</summary>
public class Wiggler : Component {
    public float Counter;

    public Wiggler() : base(false, false) { }

    public void Start() {
        Counter = 0.5f;
        Active = true;
    }

    public override void Update() {
        Counter = Math.Max(Counter - Engine.DeltaTime, 0f);
        Active = Counter > 0f;
    }
}
