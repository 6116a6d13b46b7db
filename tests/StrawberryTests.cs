/*
 * Runs strawberries, seeds, hair and heart gems through frames, deaths and respawns to check
 * collect speeds, keeping berries on death, golden berries, area completion, hair gravity and
 * blocked hearts. Carried and Following attach entities to the shared Player's Leader, Berry adds
 * a loose berry, and Frames advances the level. Leader's static storedBerries and storedOffsets
 * hold kept berries between a death and the next respawn, which empties them. Most tests switch
 * features on through Settings together with MasterSwitch. The Session fields turn the same
 * features on without MasterSwitch.
 */
using System.Linq;
using Celeste;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

namespace FollowerAddons.Tests;

public class StrawberryTests : Host {
    [Fact]
    public void InstantCollectsFollowedBerriesOnTheirFirstUpdateButKeepsAGolden() {
        Settings.MasterSwitch = true;
        // CollectSpeed 2 is the INSTANT entry.
        Settings.CollectSpeed = 2;
        Strawberry[] berries = { Carried(1), Carried(2) };
        Strawberry golden = Carried(3, golden: true);
        Strawberry loose = Berry(4);
        Frames(1);
        Assert.All(berries, berry => Assert.True(berry.collected));
        // A golden berry is kept until EvenIfGolden is set. A loose berry has no leader, so it is
        // never collected here.
        Assert.False(golden.collected);
        Assert.False(loose.collected);
        // The keys are sorted so the check does not depend on the order of collection.
        Assert.Equal(new[] { "a:1", "a:2" }, Level.Session.Strawberries.Select(id => id.Key).Order());

        Settings.EvenIfGolden = true;
        Frames(1);
        Assert.True(golden.collected);
    }

    [Fact]
    public void DefaultCollectsOnSafeGroundWhilePreventAndStopCollectHoldBerries() {
        Player.OnSafeGround = true;
        Settings.MasterSwitch = true;
        Settings.CollectSpeed = 1;
        Strawberry held = Carried(1);
        // Under PREVENT, 30 frames on safe ground still leave the berry with the player's leader.
        Frames(30);
        Assert.False(held.collected);
        Assert.Equal(Player.Leader, held.Follower.Leader);

        // Under DEFAULT, the same 30 frames on safe ground are enough to collect the berry.
        Settings.CollectSpeed = 0;
        Frames(30);
        Assert.True(held.collected);

        Player.OnSafeGround = false;
        Settings.CollectSpeed = 2;
        // Session.StopCollect holds a berry back even under INSTANT and off safe ground.
        Session.StopCollect = true;
        Strawberry stopped = Carried(2);
        Frames(5);
        Assert.False(stopped.collected);
    }

    [Fact]
    public void KeepOnDeathFliesBerriesBackAndGivesThemToTheRespawnedPlayer() {
        Settings.MasterSwitch = true;
        Settings.KeepOnDeath = true;
        Strawberry berry = Carried(1);
        // With KeepOnDeath on, merely carrying a berry already records it in DoNotLoad and in
        // StoredStrawberries, before any death.
        Assert.Contains(berry.ID, Level.Session.DoNotLoad);
        Assert.Contains("a:1", Session.StoredStrawberries);

        Player.Die(Vector2.Zero, false, true);
        Assert.Null(Player);
        // The death clears Player and moves the berry into Leader's stored list.
        Assert.Equal(new[] { berry }, Leader.storedBerries);
        // Traced positions: after 8 frames the berry sits at (140, 100). Twelve frames later it is
        // between 1 and 40 pixels from (100, 80). After 60 more frames it rests there to within
        // 0.01.
        Frames(8);
        Assert.Equal(new Vector2(140f, 100f), berry.Position);
        Frames(12);
        float halfway = Vector2.Distance(berry.Position, new Vector2(100f, 80f));
        Assert.InRange(halfway, 1f, 40f);
        Frames(60);
        Assert.Equal(100f, berry.Position.X, 0.01f);
        Assert.Equal(80f, berry.Position.Y, 0.01f);

        Level.LoadLevel(Player.IntroTypes.Respawn, false);
        Assert.Equal(Player.Leader, berry.Follower.Leader);
        // On respawn the berry is handed back 20 pixels above the new player, and both stored
        // lists are emptied.
        Assert.Equal(Player.Position - new Vector2(0f, 20f), berry.Position);
        Assert.Empty(Leader.storedBerries);
        Assert.Empty(Leader.storedOffsets);
    }

    [Fact]
    public void AGoldenBerryStopsKeepOnDeathUnlessEvenIfGolden() {
        // Session.KeepOnDeath alone switches the feature on, without MasterSwitch.
        Session.KeepOnDeath = true;
        Strawberry golden = Carried(1, golden: true);
        Strawberry red = Carried(2);
        Player.Die(Vector2.Zero, false, true);
        // A carried golden berry stops all keeping, so the red berry gets no Alarm for a return
        // flight either.
        Assert.Empty(Leader.storedBerries);
        Assert.Null(red.Get<Alarm>());

        Level.LoadLevel(Player.IntroTypes.Respawn, false);
        golden = Carried(3, golden: true);
        red = Carried(4);
        Settings.EvenIfGolden = true;
        Player.Die(Vector2.Zero, false, true);
        // With EvenIfGolden set, both berries are stored in the order they were carried, and each
        // one gets an Alarm.
        Assert.Equal(new[] { golden, red }, Leader.storedBerries);
        Assert.NotNull(red.Get<Alarm>());
    }

    [Fact]
    public void TheInvincibleAssistSkipsKeepingAndReleasing() {
        SaveData.Instance.Assists.Invincible = true;
        Settings.MasterSwitch = true;
        Settings.KeepOnDeath = true;
        Strawberry berry = Carried(1);
        Player.Die(Vector2.Zero, false, true);
        // Under the Invincible assist, dying neither keeps the berry nor releases it.
        Assert.Empty(Leader.storedBerries);
        Assert.Null(berry.Get<Alarm>());

        Level.LoadLevel(Player.IntroTypes.Respawn, false);
        Settings.KeepOnDeath = false;
        Player.Die(Vector2.Zero, false, true);
        // Even with KeepOnDeath off, the berry's entries in DoNotLoad and StoredStrawberries stay
        // in place.
        Assert.Contains(berry.ID, Level.Session.DoNotLoad);
        Assert.Contains("a:1", Session.StoredStrawberries);
    }

    [Fact]
    public void WithoutKeepOnDeathDyingReleasesUncollectedBerries() {
        Settings.MasterSwitch = true;
        Settings.KeepOnDeath = true;
        Strawberry berry = Carried(1);
        // Turning KeepOnDeath off after pickup means the death removes the berry from DoNotLoad
        // and clears StoredStrawberries.
        Settings.KeepOnDeath = false;
        Player.Die(Vector2.Zero, false, true);
        Assert.DoesNotContain(berry.ID, Level.Session.DoNotLoad);
        Assert.Empty(Session.StoredStrawberries);
        Assert.Empty(Leader.storedBerries);
    }

    [Fact]
    public void StopSeedPoppingKeepsASeedFollowing() {
        StrawberrySeed popped = Following(new StrawberrySeed(), Player.Leader);
        // Without StopSeedPopping, the seed loses its leader within 40 frames.
        Frames(40);
        Assert.False(popped.Follower.HasLeader);

        Session.StopSeedPopping = true;
        StrawberrySeed kept = Following(new StrawberrySeed(), Player.Leader);
        Frames(120);
        Assert.True(kept.Follower.HasLeader);
    }

    [Fact]
    public void AreaCompleteSendsBerriesPastTheBufferStraightToTheSession() {
        Settings.MasterSwitch = true;
        Settings.CollectSpeed = 1;
        // With a buffer of 1, only the first berry is collected the normal way. The other two go
        // straight to the session, all three leave the scene, and the collect override is cleared
        // afterwards.
        Settings.MaxFollowersBuffer = 1;
        Strawberry[] berries = { Carried(1), Carried(2), Carried(3) };
        Level.RegisterAreaComplete();
        Assert.True(berries[0].collected);
        Assert.All(berries.Skip(1), berry => Assert.False(berry.collected));
        Assert.All(berries, berry => Assert.Null(berry.Scene));
        Assert.Equal(3, Level.Session.Strawberries.Count);
        Assert.True(Level.Session.Completed);
        Assert.False(Session.StrawberriesOverrideCollect);
    }

    [Fact]
    public void StopHairFallTakesGravityOffAndEasesTheHairWhileInControl() {
        Settings.MasterSwitch = true;
        Settings.StopHairFall = true;
        Player.UpdateHair(true);
        // Without gravity, every hair node stays at (100, 100).
        Assert.All(Player.Hair.Nodes, node => Assert.Equal(new Vector2(100f, 100f), node));

        // The leader's past points pull upward, and the eased node moves only to (100, 98). With
        // the player out of control, the same pull leaves the node falling to (100, 101).
        Player.Leader.PastPoints.AddRange(Enumerable.Repeat(new Vector2(100f, 40f), 5));
        Player.Hair.AfterUpdate();
        Assert.Equal(new Vector2(100f, 98f), Player.Hair.Nodes[1]);
    }

    [Fact]
    public void HairFallsAsUsualOutOfControl() {
        Session.StopHairFall = true;
        Player.InControl = false;
        Player.Leader.PastPoints.AddRange(Enumerable.Repeat(new Vector2(100f, 40f), 5));
        Player.UpdateHair(true);
        Player.Hair.AfterUpdate();
        Assert.Equal(new Vector2(100f, 101f), Player.Hair.Nodes[1]);
    }

    [Fact]
    public void StopHeartCollectBouncesThePlayerOffTheHeart() {
        Settings.MasterSwitch = true;
        Settings.StopHeartCollect = true;
        HeartGem heart = new() { Position = new Vector2(100f, 90f) };
        Level.Add(heart);
        heart.Collect(Player);
        Assert.False(heart.Collected);
        Assert.Equal(Level, heart.Scene);
        // In screen coordinates a positive Speed.Y points down, so the player is pushed straight
        // down off the heart, which stays in the level and wiggles upward.
        Assert.True(Player.Speed.Y > 0f && Player.Speed.X == 0f);
        Assert.True(heart.moveWiggler.Active && heart.ScaleWiggler.Active);
        Assert.Equal(-Vector2.UnitY, heart.moveWiggleDir);
    }

    [Fact]
    public void AHeartThatEndsTheMapIsCollectedAndRaisesTheCollectOverride() {
        // A heart that ends the map is collected and raises StrawberriesOverrideCollect.
        Level.Session.MapData.Meta.HeartIsEnd = true;
        HeartGem heart = new();
        Level.Add(heart);
        heart.Collect(Player);
        Assert.True(heart.Collected && Level.Session.HeartGem);
        Assert.True(Session.StrawberriesOverrideCollect);
    }

    [Fact]
    public void SessionStrawberriesComeBackOncePerKeyOnlyOnALoadFromTheLoader() {
        Settings.MasterSwitch = true;
        Settings.SessionStrawberries = true;
        // The duplicate "a:1" is spawned only once, and every restored berry is placed at the
        // RespawnPoint.
        Session.StoredStrawberries.AddRange(new[] { "a:1", "a:1", "b:2" });
        Level fromLoader = new() { Session = { RespawnPoint = new Vector2(30f, 60f) } };
        fromLoader.LoadLevel(Player.IntroTypes.Respawn, true);
        Strawberry[] berries = fromLoader.Entities.FindAll<Strawberry>().ToArray();
        Assert.Equal(new[] { "a:1", "b:2" }, berries.Select(berry => berry.ID.Key));
        Assert.All(berries, berry => Assert.Equal(new Vector2(30f, 60f), berry.Position));

        Level transition = new();
        // When the second argument is false, LoadLevel spawns no stored berries.
        transition.LoadLevel(Player.IntroTypes.Respawn, false);
        Assert.Empty(transition.Entities.FindAll<Strawberry>());
    }
}
