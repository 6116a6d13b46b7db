/*
 * Checks that the module attaches all of its hooks and that Unload detaches every one of them.
 * Entities the hooks already changed keep those changes. AttachedHooks uses reflection to count
 * the delegates held in static non-public fields of On.Celeste types and of Everest.Events.Player.
 * A field holding null adds zero to the count.
 */
using System;
using System.Linq;
using System.Reflection;
using Celeste;
using Celeste.Mod;
using Monocle;
using Xunit;

namespace FollowerAddons.Tests;

public class ModuleTests : Host {
    /// <summary>Hooks attached to the stand-in's hook events and to the player spawn event.</summary>
    private static int AttachedHooks() {
        return typeof(On.Celeste.Follower).Assembly.GetTypes()
            .Where(type => type.Namespace == "On.Celeste" || type == typeof(Everest.Events.Player))
            .SelectMany(type => type.GetFields(BindingFlags.NonPublic | BindingFlags.Static))
            .Select(field => field.GetValue(null) as Delegate)
            .Sum(hooks => hooks?.GetInvocationList().Length ?? 0);
    }

    [Fact]
    public void LoadAttachesEveryHookAndUnloadLeavesTheGamePlain() {
        // Fourteen delegates are expected once setup is done.
        Assert.Equal(14, AttachedHooks());
        Strawberry berry = Carried(1);
        Settings.MasterSwitch = true;
        Settings.FollowerScale = 15;
        Frames(1);
        Assert.Equal(1.25f, berry.Get<Sprite>().Scale.X);

        Module.Unload();
        Assert.Equal(0, AttachedHooks());
        Frames(1);
        // With the hooks gone, nothing changes the sprite again, so its scale stays at 1.25.
        Assert.Equal(1.25f, berry.Get<Sprite>().Scale.X);
        Session.OverMaxFollowerBuffer = true;
        Assert.NotNull(Audio.CreateInstance("event:/game/general/strawberry_get"));
    }
}
