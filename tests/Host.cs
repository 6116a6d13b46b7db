using System;
using System.IO;
using System.Linq;
using Celeste;
using Celeste.Mod.FollowerAddons;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

// The module's hooks and the stand-in's lists are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FollowerAddons.Tests;

/// <summary>
/// The host's part, as the example does it: the module loaded with new settings and session, and a
/// level loaded from the loader so that a Player stands at its respawn point. The console is caught.
/// </summary>
public class Host : IDisposable {
    protected readonly FollowerAddonsModule Module = new();
    protected readonly Level Level = new();
    protected readonly StringWriter Log = new();
    private readonly TextWriter console = Console.Out;

    protected Host() {
        Console.SetOut(Log);
        TrailManager.Snapshots.Clear();
        GraphicsComponent.Outlines.Clear();
        Leader.storedBerries.Clear();
        Leader.storedOffsets.Clear();
        SaveData.Instance = new SaveData();
        Module._Settings = new FollowerAddonsModuleSettings();
        Module._Session = new FollowerAddonsModuleSession();
        Module.Load();
        Level.Session.Level = "a";
        Level.Session.RespawnPoint = new Vector2(100f, 100f);
        Level.LoadLevel(Player.IntroTypes.Respawn, true);
    }

    protected static FollowerAddonsModuleSettings Settings => FollowerAddonsModule.Settings;

    protected static FollowerAddonsModuleSession Session => FollowerAddonsModule.Session;

    protected Player Player => Level.Tracker.GetEntity<Player>();

    /// <summary>A berry with a Sprite, placed in the level 40 px right of the respawn point.</summary>
    protected Strawberry Berry(int id, bool golden = false, bool moon = false) {
        EntityData data = new() { Position = new Vector2(140f, 100f) };
        data.Values["golden"] = golden;
        data.Values["moon"] = moon;
        Strawberry berry = new(data, Vector2.Zero, new EntityID("a", id));
        berry.Add(new Sprite());
        Level.Add(berry);
        return berry;
    }

    /// <summary>A berry that the Player has touched.</summary>
    protected Strawberry Carried(int id, bool golden = false) {
        Strawberry berry = Berry(id, golden);
        berry.OnPlayer(Player);
        return berry;
    }

    /// <summary>Adds the entity to the level, with a Follower where it has none, and the leader gains it.</summary>
    protected T Following<T>(T entity, Leader leader) where T : Entity {
        if (entity.Get<Follower>() == null)
            entity.Add(new Follower());
        Level.Add(entity);
        leader.GainFollower(entity.Get<Follower>());
        return entity;
    }

    protected void Frames(int count) {
        for (int i = 0; i < count; i++)
            Level.Update();
    }

    protected int LogCount(string text) => Log.ToString().Split('\n').Count(line => line.Contains(text));

    public void Dispose() {
        Module.Unload();
        Console.SetOut(console);
    }
}
