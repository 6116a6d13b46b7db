/*
 * Checks that the follower add-ons resize and re-depth followers and held holdables, draw their
 * trails, obey the follower limit, and leave alone entities that have neither a Sprite nor an
 * Image. Each test sets Settings or Session values, runs a number of Frames on the Host, then
 * checks the result. It reads sprite scales, depths, TrailManager snapshots, collected flags, what
 * the audio hook returns and log counts. TrailOf takes the colour of an entity's newest snapshot,
 * so the latest frames decide it.
 */
using System.Linq;
using Celeste;
using Celeste.Mod.FollowerAddons;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

namespace FollowerAddons.Tests;

public class FollowerTests : Host {
    /// <summary>
    /// Last throws when the entity has no snapshot, so the tests call this only where a trail is
    /// expected.
    /// </summary>
    private Color TrailOf(Entity entity) => TrailManager.Snapshots.Last(snapshot => snapshot.Entity == entity).Color;

    [Fact]
    public void FollowerShrinksAQuarterPerUpdateDrawsDeeperAndIsResetOnce() {
        Strawberry berry = Carried(1);
        berry.Depth = -100;
        // With Depth set to -100 beforehand, the asserts expect 10100 while the berry is resized,
        // and -100 again once it is back at scale 1.
        Settings.MasterSwitch = true;
        Settings.FollowerScale = 5;
        // The expected scales fall by 0.25 a frame and stop at 0.5: 0.75 after one frame, then 0.5
        // after both the second and the third.
        Frames(1);
        Assert.Equal(0.75f, berry.Get<Sprite>().Scale.X);
        Assert.Equal(10100, berry.Depth);
        Frames(2);
        Assert.Equal(new Vector2(0.5f), berry.Get<Sprite>().Scale);

        // Going back to 10 restores scale 1 and the old depth within one frame. The hand-set scale
        // of 3 then lasts through another frame, so the reset is done only once.
        Settings.FollowerScale = 10;
        Frames(1);
        Assert.Equal(Vector2.One, berry.Get<Sprite>().Scale);
        Assert.Equal(-100, berry.Depth);
        berry.Get<Sprite>().Scale = new Vector2(3f);
        Frames(1);
        Assert.Equal(new Vector2(3f), berry.Get<Sprite>().Scale);
    }

    [Fact]
    public void SizeOverrideWorksWithMasterOffAndReachesOtherLeadersOnlyWhenAlwaysSized() {
        Strawberry berry = Carried(1);
        // The key follows a second leader that is not the player, so the override leaves it at
        // scale 1 until FollowersAlwaysSized is set.
        Entity other = new();
        Leader otherLeader = new();
        other.Add(otherLeader);
        Level.Add(other);
        Key key = new();
        key.Add(new Image());
        Following(key, otherLeader);

        // MasterSwitch is not set in this test. The override alone grows the carried berry from 1
        // to 1.25 in one frame and leaves its depth at 0.
        Session.FollowerSizeOverride = 20f;
        Frames(1);
        Assert.Equal(1.25f, berry.Get<Sprite>().Scale.X);
        Assert.Equal(Vector2.One, key.Get<Image>().Scale);
        Assert.Equal(0, berry.Depth);

        Session.FollowersAlwaysSized = true;
        Frames(1);
        Assert.Equal(1.25f, key.Get<Image>().Scale.X);
    }

    [Fact]
    public void FollowerTrailsEveryTenthOfASecondInTheirTypesColour() {
        Settings.MasterSwitch = true;
        Strawberry red = Carried(1);
        Strawberry golden = Carried(2, golden: true);
        Strawberry moon = Berry(3, moon: true);
        // The moon berry joins through OnPlayer instead of Carried, so the follower is gained
        // through the hooked OnPlayer chain.
        moon.OnPlayer(Player);
        StrawberrySeed seed = new();
        seed.Add(new Sprite());
        Following(seed, Player.Leader);
        Key key = new();
        key.Add(new Image());
        Following(key, Player.Leader);

        // The five followers give ten snapshots in all over twelve frames. Each one's newest
        // snapshot carries the colour for its type.
        Frames(12);
        Assert.Equal(10, TrailManager.Snapshots.Count);
        Assert.Equal(Color.IndianRed, TrailOf(red));
        Assert.Equal(Color.DarkGoldenrod, TrailOf(golden));
        Assert.Equal(Color.Green, TrailOf(moon));
        Assert.Equal(Color.LimeGreen, TrailOf(seed));
        Assert.Equal(Color.DarkGoldenrod, TrailOf(key));

        // The controller goes through the loader path. Its entities list names Key and Strawberry,
        // so the golden berry and the key take its colour while the seed keeps its own.
        EntityData controller = new() { Name = "FollowerAddons/TrailColorController" };
        controller.Values["entities"] = "Key;Strawberry";
        controller.Values["color"] = "#8000ff";
        Level.LoadCustomEntity(controller, Vector2.Zero);
        Frames(6);
        Assert.Equal(new Color(128, 0, 255), TrailOf(golden));
        Assert.Equal(new Color(128, 0, 255), TrailOf(key));
        Assert.Equal(Color.LimeGreen, TrailOf(seed));
    }

    [Fact]
    public void TrailsNeedTheSettingUnderMasterOrTheSessionFlag() {
        Carried(1);
        Settings.MasterSwitch = false;
        Frames(12);
        // With MasterSwitch off, twelve frames give no snapshot. The session flag alone then gives
        // exactly one in six frames.
        Assert.Empty(TrailManager.Snapshots);

        Session.FollowerTrails = true;
        Frames(6);
        Assert.Single(TrailManager.Snapshots);
    }

    [Fact]
    public void HeldHoldableGrowsAndTrailsWhileADroppedOneStaysAtOne() {
        Settings.MasterSwitch = true;
        Settings.HoldableScale = 20;
        TheoCrystal theo = new();
        Glider jelly = new();
        foreach (Entity entity in new Entity[] { theo, jelly }) {
            entity.Add(new Sprite());
            entity.Add(new Holdable());
            Level.Add(entity);
        }
        // Only the crystal is held, so only it should grow to 2, draw at depth 10100 and leave a
        // trail. The glider stays at scale 1 and depth 0 until it is held too.
        theo.Get<Holdable>().Holder = Player;

        Frames(6);
        Assert.Equal(new Vector2(2f), theo.Get<Sprite>().Scale);
        Assert.Equal(10100, theo.Depth);
        Assert.Equal(Color.ForestGreen, TrailOf(theo));
        Assert.Equal(Vector2.One, jelly.Get<Sprite>().Scale);
        Assert.Equal(0, jelly.Depth);
        Assert.DoesNotContain(TrailManager.Snapshots, snapshot => snapshot.Entity == jelly);

        jelly.Get<Holdable>().Holder = Player;
        Frames(6);
        Assert.Equal(Color.CornflowerBlue, TrailOf(jelly));
    }

    [Fact]
    public void OverTheLimitPausesTrailsInstantCollectAndSoundWithOneWarning() {
        Settings.MasterSwitch = true;
        Settings.MaxFollowersBuffer = 1;
        Strawberry first = Carried(1);
        Strawberry second = Carried(2);
        // Two carried berries against a buffer of 1 set the over-limit flag within one frame.
        Frames(1);
        Assert.True(Session.OverMaxFollowerBuffer);

        // While over the limit, trails stay off and a raised CollectSpeed collects nothing.
        // Creating the strawberry_get sound gives null through the audio hook, and the warning is
        // logged only once over twelve frames.
        Settings.CollectSpeed = 2;
        Frames(12);
        Assert.Empty(TrailManager.Snapshots);
        Assert.False(first.collected);
        Assert.Null(Audio.CreateInstance("event:/game/general/strawberry_get"));
        Assert.Equal(1, LogCount("exceded the limit"));

        // Collecting one berry by hand brings the count under the limit. Within three frames the
        // pause lifts, the other berry is collected, the unpause message is logged once and the
        // sound can be created again.
        first.OnCollect();
        Frames(3);
        Assert.False(Session.OverMaxFollowerBuffer);
        Assert.True(second.collected);
        Assert.Equal(1, LogCount("Features unpaused."));
        Assert.NotNull(Audio.CreateInstance("event:/game/general/strawberry_get"));
    }

    [Fact]
    public void FollowerWithNeitherSpriteNorImageIsLeftAlone() {
        Settings.MasterSwitch = true;
        Settings.FollowerScale = 15;
        // The key has neither a Sprite nor an Image, so no EntityDepthFinder is attached. Its
        // depth of 7 stays, and it leaves no trail even with scaling set.
        Key key = Following(new Key { Depth = 7 }, Player.Leader);

        Frames(12);
        Assert.Null(key.Get<FollowerAddonsModule.EntityDepthFinder>());
        Assert.Equal(7, key.Depth);
        Assert.Empty(TrailManager.Snapshots);
    }
}
