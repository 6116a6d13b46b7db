/*
 * Checks that entities and triggers built by the level's custom-entity loader read their settings
 * from map data and then change the shared Session, SaveData and render output. Load builds an
 * EntityData named under "FollowerAddons/" with ID 9, fills in the given values and casts whatever
 * the loader returns. EnterAndLeave sends the shared Player into a trigger and back out, and
 * compares a read-back value after each step. Every assertion reads state that earlier calls in
 * the same test left behind, so the order of calls within a test matters.
 */
using System;
using Celeste;
using Celeste.Mod.FollowerAddons;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

namespace FollowerAddons.Tests;

public class MapTests : Host {
    /// <summary>Made by the loader from map data under its "FollowerAddons/" name.</summary>
    private T Load<T>(string name, params (string Key, object Value)[] values) where T : Entity {
        // The fixed ID 9 shows up again in the completion flag name checked further down. A second
        // placement therefore needs another ID to count as a different trigger.
        EntityData data = new() { Name = "FollowerAddons/" + name, ID = 9 };
        foreach ((string key, object value) in values)
            data.Values[key] = value;
        // Every entity is placed at the origin. The cast throws if the loader returns an entity
        // that is not a T.
        return (T) Level.LoadCustomEntity(data, Vector2.Zero);
    }

    /// <summary>
    /// Values are compared as boxed objects, so a tuple such as (15f, false) equals only a tuple
    /// with the same element types and values.
    /// </summary>
    private void EnterAndLeave(Trigger trigger, Func<object> read, object onEnter, object onLeave) {
        trigger.OnEnter(Player);
        Assert.Equal(onEnter, read());
        trigger.OnLeave(Player);
        Assert.Equal(onLeave, read());
    }

    [Fact]
    public void MapEntitiesTakeTheirValuesFromTheMap() {
        // When the "depth" key is absent, the depth falls back to 0.
        Assert.Equal(-5, Load<Entity>("CustomDepthTouchSwitch", ("depth", -5)).Depth);
        Assert.Equal(0, Load<Entity>("CustomDepthTouchSwitch").Depth);

        // The colour "ff8000" is expected to come out as (255, 128, 0), and the offset 2 is passed
        // through as given.
        Load<Entity>("EntityOutliner", ("entities", "Strawberry;Key"), ("color", "ff8000"), ("offset", 2), ("global", true));
        Strawberry berry = Berry(1);
        Key key = new();
        key.Add(new Image());
        Glider glider = new();
        glider.Add(new Sprite());
        Level.Add(key);
        Level.Add(glider);
        // Render is what fills GraphicsComponent.Outlines, so the check has to come after it. Only
        // the berry's Sprite is recorded. The Key, which carries only an Image, and the unlisted
        // Glider add nothing.
        Level.Render();
        Assert.Equal(new[] { ((GraphicsComponent) berry.Get<Sprite>(), new Color(255, 128, 0), 2) }, GraphicsComponent.Outlines);

        // Setting "global" to true gives the controller the Tags.Global tag; without it the tag
        // stays 0.
        Assert.Equal(Tags.Global, Load<Entity>("TrailColorController", ("entities", "Key"), ("global", true)).Tag);
        Assert.Equal(0, Load<Entity>("TrailColorController", ("entities", "Key")).Tag);
    }

    [Fact]
    public void TriggersSetTheirSessionValuesOnEnterAndLeave() {
        // Each case gives the values expected after entering and after leaving. Without
        // resetOnLeave, the entered values stay after leaving, as the size-5 case and the second
        // heart case show.
        EnterAndLeave(Load<Trigger>("FollowerSizeTrigger", ("sizeMult", 15f), ("resetOnLeave", true)),
            () => (Session.FollowerSizeOverride, Session.FollowersAlwaysSized), (15f, false), (1f, true));
        EnterAndLeave(Load<Trigger>("FollowerSizeTrigger", ("sizeMult", 5f), ("alwaysScale", true)),
            () => (Session.FollowerSizeOverride, Session.FollowersAlwaysSized), (5f, true), (5f, true));
        EnterAndLeave(Load<Trigger>("HoldableSizeTrigger", ("sizeMult", 20f), ("resetOnLeave", true), ("alwaysScale", true)),
            () => (Session.HoldableSizeOverride, Session.HoldablesAlwaysSized), (20f, true), (1f, false));
        EnterAndLeave(Load<Trigger>("FollowerTrailTrigger", ("triggerOn", true), ("resetOnLeave", true)),
            () => Session.FollowerTrails, true, false);
        // When triggerOn is absent, entering writes false, and resetting on leave writes true. The
        // Strawberry Blockfield case below follows the same pattern for StopCollect.
        EnterAndLeave(Load<Trigger>("HoldableTrailTrigger", ("resetOnLeave", true)),
            () => Session.HoldableTrails, false, true);
        EnterAndLeave(Load<Trigger>("StrawberryBlockfieldTrigger", ("triggerOn", true), ("keepOnDeath", true), ("resetOnLeave", true)),
            () => (Session.StopCollect, Session.KeepOnDeath), (true, true), (false, false));
        EnterAndLeave(Load<Trigger>("StrawberryBlockfieldTrigger", ("resetOnLeave", true)),
            () => (Session.StopCollect, Session.KeepOnDeath), (false, false), (true, false));
        EnterAndLeave(Load<Trigger>("CrystalHeartBlockfieldTrigger", ("enable", true), ("resetOnLeave", true)),
            () => Session.StopHeartCollect, true, false);
        EnterAndLeave(Load<Trigger>("CrystalHeartBlockfieldTrigger", ("enable", true)),
            () => Session.StopHeartCollect, true, true);
        EnterAndLeave(Load<Trigger>("DisableHairGravityTrigger", ("enable", true), ("resetOnLeave", true)),
            () => Session.StopHairFall, true, true);
    }

    [Fact]
    public void RegisterAreaCompleteTriggerCollectsThePlayersBerriesAndRegistersWhenAsked() {
        // CollectSpeed 1 is the PREVENT entry in the menu, so any berry collected here is
        // collected by the trigger, not by normal pickup.
        Settings.MasterSwitch = true;
        Settings.CollectSpeed = 1;
        Strawberry[] berries = { Carried(1), Carried(2) };
        Key key = Following(new Key(), Player.Leader);
        Trigger trigger = Load<Trigger>("CustomRegisterAreaCompleteTrigger", ("collectStrawberries", true), ("registerInSave", true));
        trigger.OnEnter(Player);
        Assert.All(berries, berry => Assert.True(berry.collected));
        // Only strawberries are collected; the key keeps following its leader.
        Assert.True(key.Get<Follower>().HasLeader);
        Assert.Equal(new[] { Level.Session }, SaveData.Instance.Completions);
        // The flag name joins the lower-cased trigger name with the entity ID "a:9".
        Assert.True(Level.Session.GetFlag("fa_customregisterareacompletetrigger_a:9"));

        // Without onlyOnce, entering again collects a newly carried berry and registers a second
        // completion.
        Strawberry again = Carried(3);
        trigger.OnEnter(Player);
        Assert.True(again.collected);
        Assert.Equal(2, SaveData.Instance.Completions.Count);

        // With no values given, registerInSave is off, so entering leaves the completion count at
        // 2.
        Trigger unsaved = Load<Trigger>("CustomRegisterAreaCompleteTrigger");
        unsaved.OnEnter(Player);
        Assert.Equal(2, SaveData.Instance.Completions.Count);
    }

    [Fact]
    public void RegisterAreaCompleteTriggerWithOnlyOnceFiresOncePerPlacedTrigger() {
        Trigger trigger = Load<Trigger>("CustomRegisterAreaCompleteTrigger", ("collectStrawberries", true), ("onlyOnce", true));
        trigger.OnEnter(Player);
        Strawberry berry = Carried(1);
        // With onlyOnce set, the second entry does nothing, so the berry picked up after the first
        // entry stays uncollected.
        trigger.OnEnter(Player);
        Assert.False(berry.collected);

        // The same values under ID 10 count as a separate placement, so this trigger still fires
        // once.
        EntityData other = new() { Name = "FollowerAddons/CustomRegisterAreaCompleteTrigger", ID = 10 };
        other.Values["collectStrawberries"] = true;
        other.Values["onlyOnce"] = true;
        ((Trigger) Level.LoadCustomEntity(other, Vector2.Zero)).OnEnter(Player);
        Assert.True(berry.collected);
    }
}
