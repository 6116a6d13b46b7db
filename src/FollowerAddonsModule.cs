/*
 * Hooks Celeste's follower, strawberry, holdable, hair, death, respawn, crystal heart, audio and
 * level-loading code so that entities trailing the player or held by her can be rescaled,
 * re-layered and given trails, and so that strawberry collection, death loss and reloading behave
 * differently. Load subscribes the handlers and Unload removes the same set. The handlers share
 * state through the static Settings (mod options) and Session (per-session flags).
 * OverMaxFollowerBuffer is raised by the follower hook and read by the trail, strawberry and audio
 * hooks. StrawberriesOverrideCollect is raised around calls to orig so the collect hook lets the
 * game's own collection through. StoredStrawberries keys are added when a berry is touched,
 * dropped on collection or on death, and turned back into berries on level load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;
using FMOD.Studio;
using Celeste.Mod.FollowerAddons.Entities;

namespace Celeste.Mod.FollowerAddons;

public class FollowerAddonsModule : EverestModule {
    public override Type SettingsType => typeof(FollowerAddonsModuleSettings);
    /// <summary>
    /// Settings and Session cast the base module's storage through Instance, so neither works until
    /// the constructor below has set Instance.
    /// </summary>
    public static FollowerAddonsModuleSettings Settings => (FollowerAddonsModuleSettings) Instance._Settings;

    public override Type SessionType => typeof(FollowerAddonsModuleSession);
    public static FollowerAddonsModuleSession Session => (FollowerAddonsModuleSession) Instance._Session;

    /// <summary>
    /// Set once by the constructor; a second construction would replace it, and every static
    /// accessor would then read the new module's data.
    /// </summary>
    public static FollowerAddonsModule Instance { get; private set; }

    public FollowerAddonsModule() {
        Instance = this;
    }

    /// <summary>
    /// Each handler attached here has a matching detach in Unload, so adding a hook means adding it
    /// in both places or it stays attached after unloading.
    /// </summary>
    public override void Load() {
        On.Celeste.Follower.Update += FollowerUpdateOverride;
        On.Celeste.Strawberry.OnCollect += StrawberryCollectOverride;
        On.Celeste.Strawberry.Update += StrawberryUpdateOverride;
        On.Celeste.Strawberry.OnPlayer += StrawberryOnPlayerOverride;
        On.Celeste.StrawberrySeed.Update += StrawberrySeedUpdateOverride;
        On.Celeste.Level.RegisterAreaComplete += StrawberriesOverrideCollect;
        On.Celeste.Holdable.Update += HoldableUpdateOverride;
        On.Celeste.Player.UpdateHair += PlayerUpdateHairOverride;
        On.Celeste.PlayerHair.AfterUpdate += PlayerHairAfterUpdateOverride;
        On.Celeste.Player.Die += PlayerDieOverride;
        Everest.Events.Player.OnSpawn += PlayerRespawnOverride;
        On.Celeste.HeartGem.Collect += CrystalHeartCollectOverride;
        On.Celeste.Audio.CreateInstance += AudioCreateInstanceOverride;
        On.Celeste.Level.LoadLevel += LoadLevelOverride;
    }

    /// <summary>
    /// Removes exactly the handlers Load added, in the same order.
    /// </summary>
    public override void Unload() {
        On.Celeste.Follower.Update -= FollowerUpdateOverride;
        On.Celeste.Strawberry.OnCollect -= StrawberryCollectOverride;
        On.Celeste.Strawberry.Update -= StrawberryUpdateOverride;
        On.Celeste.Strawberry.OnPlayer -= StrawberryOnPlayerOverride;
        On.Celeste.StrawberrySeed.Update -= StrawberrySeedUpdateOverride;
        On.Celeste.Level.RegisterAreaComplete -= StrawberriesOverrideCollect;
        On.Celeste.Holdable.Update -= HoldableUpdateOverride;
        On.Celeste.Player.UpdateHair -= PlayerUpdateHairOverride;
        On.Celeste.PlayerHair.AfterUpdate -= PlayerHairAfterUpdateOverride;
        On.Celeste.Player.Die -= PlayerDieOverride;
        Everest.Events.Player.OnSpawn -= PlayerRespawnOverride;
        On.Celeste.HeartGem.Collect -= CrystalHeartCollectOverride;
        On.Celeste.Audio.CreateInstance -= AudioCreateInstanceOverride;
        On.Celeste.Level.LoadLevel -= LoadLevelOverride;
    }

    // The Follower class is shared by all entities that follow the player (and also the crystal heart ("4th crystal heart logic" is what the devs call it)).
    // With so, we can achieve a bunch of entities following behind the player all at once.
    // This function also contains a lot of code to handle the other addons.
    public static void FollowerUpdateOverride(On.Celeste.Follower.orig_Update orig, Follower self) {
        // Null checks and component fetching...
        Leader playerLeader = self.Leader;
        
        // A follower with no leader passes straight to the game's update untouched.
        if (playerLeader == null) {
            orig.Invoke(self);
            return;
        }

        // An exact type comparison, so an entity of a Player subclass does not count as the
        // player; isPlayer gates scaling, depth changes and trails below.
        bool isPlayer = playerLeader.Entity.GetType() == typeof(Player);
        
        Entity followable = self.Entity;
        bool followableExists = followable != null;
        
        // Stays transparent unless the type switch or a TrailColorController further down picks a
        // color.
        Color trailColor = Color.Transparent;
        
        if (!followableExists) {
            orig.Invoke(self);
            return;
        }
        // Both lists are read once here and reused by the two scaling loops below.
        List<Sprite> entitySprites = followable.Components.GetAll<Sprite>().ToList();
        bool spritesExist = entitySprites.Count > 0;
        List<Image> entityImages = followable.Components.GetAll<Image>().ToList();
        bool imagesExist = entityImages.Count > 0;
        
        // CelesteNet's Strawberries cause a lot of issues with FollowerAddons, simply ignore them instead of trying with special cases.
        EverestModuleMetadata cNetMetadata = new EverestModuleMetadata { Name = "CelesteNet.Client", Version = new Version(2, 0) };
        // This dependency check runs on every follower update, not once at load.
        bool cNetExists = Everest.Loader.DependencyLoaded(cNetMetadata);
        // Only entities whose type's module name equals the metadata name are treated as belonging
        // to that mod.
        bool isCNetEntity = cNetExists && followable.GetType().Module.Name == cNetMetadata.Name;

        // Because && binds tighter than ||, this reads as "has neither sprites nor images" or "is
        // such an entity"; either way the game update runs unchanged.
        if (!spritesExist && !imagesExist || isCNetEntity) {
            orig.Invoke(self);
            return;
        }

        // Adds the specific custom components on the specifc entity as needed.
        if (followable.Get<EntityDepthFinder>() == null) {
            // The depth finder is attached once per entity and remembers the depth the entity had
            // at that moment.
            followable.Add(new EntityDepthFinder(followable.Depth));
            Logger.Verbose("FollowerAddons", $"Added new {nameof(EntityDepthFinder)} to {followable}.");
        }
        EntityDepthFinder depthFinder = followable.Get<EntityDepthFinder>();
        bool depthFinderExists = depthFinder != null;
        
        if (followable.Get<EntityScaleManager>() == null) {
            followable.Add(new EntityScaleManager());
            Logger.Verbose("FollowerAddons", $"Added new {nameof(EntityScaleManager)} to {followable}.");
        }
        EntityScaleManager scaleManager = followable.Get<EntityScaleManager>();
        bool scaleManagerExists = scaleManager != null;
        
        // What sorcery is this?! Null checks...
        if (depthFinderExists && scaleManagerExists) {
            foreach (Sprite followerSprite in entitySprites) {
                // scaleReset is false while any scaling is active (enabled setting with a scale
                // other than 10, or a session override other than 1). When scaling turns off, the
                // sprite is put back to scale One once and the flag is set, so later frames leave
                // the scale to other code.
                if (Settings.MasterSwitch && Settings.FollowerScale != 10 || Session.FollowerSizeOverride != 1f) {
                    scaleManager.scaleReset = false;
                }
                else {
                    if (!scaleManager.scaleReset) {
                        followerSprite.Scale = Vector2.One;
                    }
                    scaleManager.scaleReset = true;
                }

                Vector2 spriteScale = Vector2.One;
                // The session override takes priority over the setting and, with
                // FollowersAlwaysSized, also applies to followers of non-player leaders. The
                // target is override / 10, so an override of 15 aims at 1.5 times size, reached by
                // steps of at most 0.25 per update rather than at once.
                if (Session.FollowerSizeOverride != 1f && (isPlayer || Session.FollowersAlwaysSized)) { 
                    spriteScale = Calc.Approach(followerSprite.Scale, Vector2.One * Session.FollowerSizeOverride / 10f, 0.25f);
                }
                else if (Settings.MasterSwitch && isPlayer) {
                    // FollowerScale counts in tenths: 10 is normal size, 5 is half and 20 is
                    // double.
                    spriteScale = Calc.Approach(followerSprite.Scale, Vector2.One * Settings.FollowerScale / 10f, 0.25f);
                }
                // Writes only while scaling is active, so a sprite's scale set by its own entity
                // is not overwritten once reset.
                if (!scaleManager.scaleReset) {
                    followerSprite.Scale = spriteScale;
                }
                

                // Records the entity's own depth whenever it changes to something other than
                // 10100, the value this code assigns below, so restoring later returns to the real
                // depth.
                if (followable.Depth != depthFinder.depth && followable.Depth != 10100)
                    depthFinder.depth = followable.Depth;
                
                // Runs once per sprite, so with several sprites the last one's scale decides the
                // final depth for the frame.
                if (Settings.MasterSwitch && Settings.IncreaseDepth && followerSprite.Scale != Vector2.One && isPlayer)
                    followable.Depth = 10100;
                else
                    followable.Depth = depthFinder.depth;
            }

            // Same scaling and depth logic as the sprite loop, applied to Image components.
            foreach (Image followerImage in entityImages) {
                if (Settings.MasterSwitch && Settings.FollowerScale != 10 || Session.FollowerSizeOverride != 1f) {
                    scaleManager.scaleReset = false;
                }
                else {
                    if (!scaleManager.scaleReset) {
                        followerImage.Scale = Vector2.One;
                    }
                    scaleManager.scaleReset = true;
                }

                Vector2 imageScale = Vector2.One;
                if (Session.FollowerSizeOverride != 1f && (isPlayer || Session.FollowersAlwaysSized)) {
                    imageScale = Calc.Approach(followerImage.Scale, Vector2.One * Session.FollowerSizeOverride / 10f, 0.25f);
                }
                else if (Settings.MasterSwitch && isPlayer) {
                    imageScale = Calc.Approach(followerImage.Scale, Vector2.One * Settings.FollowerScale / 10f, 0.25f);
                }
                if (!scaleManager.scaleReset) {
                    followerImage.Scale = imageScale;
                }
                

                if (followable.Depth != depthFinder.depth && followable.Depth != 10100)
                    depthFinder.depth = followable.Depth;
                
                if (Settings.MasterSwitch && Settings.IncreaseDepth && followerImage.Scale != Vector2.One && isPlayer)
                    followable.Depth = 10100;
                else
                    followable.Depth = depthFinder.depth;
            }
            
            // Trails are drawn only for the player's followers, switched on either by the setting
            // (under MasterSwitch) or by the session flag.
            if ((Settings.MasterSwitch && Settings.CreateFollowerTrails || Session.FollowerTrails) && isPlayer) {
                // Default colors by entity type; the three strawberry kinds are told apart by the
                // Golden and Moon flags in that order.
                switch (followable) {
                    case Strawberry berry:
                        if (berry.Golden) {
                            trailColor = Color.DarkGoldenrod;
                        } else if (berry.Moon) {
                            trailColor = Color.Green;
                        } else {
                            trailColor = Color.IndianRed;
                        }
                        break;
                
                    case StrawberrySeed:
                        trailColor = Color.LimeGreen;
                        break;
                
                    case Key:
                        trailColor = Color.DarkGoldenrod;
                        break;
                }

                // A TrailColorController in the scene whose entitiesSplit contains the follower's
                // type name overrides the default color; the first matching controller wins.
                foreach (TrailColorController trailController in followable.Scene.Entities.FindAll<TrailColorController>()) {
                    if (trailController.entitiesSplit.Contains(followable.GetType().Name)) {
                        trailColor = trailController.color;
                        break;
                    }
                }

                // OnInterval(0.1f) limits trail spawns to about one every tenth of a second, and
                // none are added while the follower count is over the buffer.
                if (followable.SceneAs<Level>().OnInterval(0.1f) && !Session.OverMaxFollowerBuffer)
                    TrailManager.Add(followable, trailColor);
            }
            
            // The game's own follower update runs after the adjustments, so its movement works
            // with the scale and depth already set this frame.
            orig.Invoke(self);

            if (isPlayer) {
                // Every player follower performs this check each frame. The flag and its log line
                // change only on a transition: with MaxFollowersBuffer at 50, the 51st follower
                // sets the flag and warns once, and dropping back to 50 clears it and logs once.
                if (playerLeader.Followers.Count > Settings.MaxFollowersBuffer) {
                    if (!Session.OverMaxFollowerBuffer)
                        Logger.Warn("FollowerAddons", $"The amount of entites following the player has exceded the limit set in Mod Options (MAX: {Settings.MaxFollowersBuffer}), some features have been temporarily paused for performance.");
                    Session.OverMaxFollowerBuffer = true;
                }
                else {
                    if (Session.OverMaxFollowerBuffer)
                        Logger.Info("FollowerAddons", "Features unpaused.");
                    Session.OverMaxFollowerBuffer = false;
                }
            }
        }
        else {
            orig.Invoke(self);
        }
    }

    // The Strawberry class has access to the Follower class code.
    // Through custom components, we can override specific code to achieve even more things!
    public static void StrawberryCollectOverride(On.Celeste.Strawberry.orig_OnCollect orig, Strawberry self) {
        // The game's collection runs when the override flag is raised, CollectSpeed is 0,
        // MasterSwitch is off, or CollectSpeed is 2. For any other CollectSpeed the call is
        // swallowed and the berry is not collected here. Either way, a collected berry's key is
        // removed so LoadLevel will not recreate it.
        if (Session.StrawberriesOverrideCollect || Settings.CollectSpeed == 0 || !Settings.MasterSwitch) { // When "CollectSpeed" is set to OFF.
            orig.Invoke(self);
            Session.StoredStrawberries.Remove(self.ID.Key);
        }
        else if (Settings.MasterSwitch && Settings.CollectSpeed == 2) { // When "CollectSpeed" is set to FAST.
            orig.Invoke(self);
            Session.StoredStrawberries.Remove(self.ID.Key);
        }
    }

    public static void StrawberryUpdateOverride(On.Celeste.Strawberry.orig_Update orig, Strawberry self) {
        // The berry updates normally while the follower count is over the buffer, while
        // StopCollect is set, when nothing leads it or when the mod is switched off.
        if (Session.OverMaxFollowerBuffer || Session.StopCollect || self.Follower.Leader == null || !Settings.MasterSwitch) {
            orig.Invoke(self);
            return;
        }
        
        // On FAST the berry is collected on the first update where it has a leader. The flag is
        // raised only around this call so that the collect hook above runs the game's collection
        // instead of swallowing it.
        if (Settings.CollectSpeed == 2) { // For overriding "CollectSpeed" to FAST.
            if (!self.Golden || Settings.EvenIfGolden) {
                Session.StrawberriesOverrideCollect = true;
                self.OnCollect();
                Session.StrawberriesOverrideCollect = false;
            }
        }
        
        orig.Invoke(self);
    }

    public static void StrawberryOnPlayerOverride(On.Celeste.Strawberry.orig_OnPlayer orig, Strawberry self, Player player) {
        // The ID is added to DoNotLoad before the game's handler runs, on every touch, whether or
        // not the berry ends up following.
        if (Settings.MasterSwitch && Settings.KeepOnDeath || Session.KeepOnDeath)
            // We actually need to register the strawberry in the session for death persistence to work properly.
            (self.Scene as Level).Session.DoNotLoad.Add(self.ID);
        
        orig.Invoke(self, player);
        
        // A berry that still has no leader after the game's handler was not picked up, so no key
        // is stored.
        if (self.Follower.Leader == null)
            return;
        
        // A key is stored at most once and only when the player is the leader; LoadLevel later
        // removes duplicates again, since keys are not unique.
        if (!Session.StoredStrawberries.Contains(self.ID.Key) && self.Follower.Leader.Entity.GetType() == typeof(Player))
            Session.StoredStrawberries.Add(self.ID.Key);
    }

    public static void StrawberrySeedUpdateOverride(On.Celeste.StrawberrySeed.orig_Update orig, StrawberrySeed self) {
        // Adds one frame of time to canLoseTimer before the game's seed update reads it.
        if (Settings.MasterSwitch && Settings.StopSeedPopping || Session.StopSeedPopping)
            self.canLoseTimer += Engine.DeltaTime;

        orig.Invoke(self);
    }

    public static void StrawberriesOverrideCollect(On.Celeste.Level.orig_RegisterAreaComplete orig, Level self) {
        // Berries following the player at a FollowIndex of MaxFollowersBuffer or higher are
        // written straight into the level session and removed. With a buffer of 50, the 51st berry
        // onward skips the collection sequence.
        foreach (Strawberry b in self.Entities.FindAll<Strawberry>()) {
            if (b.Follower.HasLeader && !b.collected && b.Follower.Leader.Entity.GetType() == typeof(Player) && b.Follower.FollowIndex >= Settings.MaxFollowersBuffer) {
                self.Session.Strawberries.Add(b.ID);
                b.RemoveSelf();
            }
        }

        // Raised so any collection triggered inside the game's area-complete logic passes through
        // StrawberryCollectOverride; it is lowered again once orig returns.
        Session.StrawberriesOverrideCollect = true;
        orig.Invoke(self);
        Session.StrawberriesOverrideCollect = false;
    }

    // The Holdable class contains data shared by Theo crystals and jellyfish.
    // The following functions are copies of custom components available for followers, but now available by holdables.
    public static void HoldableUpdateOverride(On.Celeste.Holdable.orig_Update orig, Holdable self) {
        // Null checks and component fetching...
        Entity holdable = self.Entity;
        bool holdableExists = holdable != null;
        // Being held plays the role that "leader is the player" plays in the follower hook.
        bool isHeld = self.IsHeld;
        
        Color trailColor = Color.Transparent;
        
        if (!holdableExists) {
            orig.Invoke(self);
            return;
        }
        List<Sprite> entitySprites = holdable.Components.GetAll<Sprite>().ToList();
        bool spritesExist = entitySprites.Count > 0;
        List<Image> entityImages = holdable.Components.GetAll<Image>().ToList();
        bool imagesExist = entityImages.Count > 0;

        // These entities aren't holdable but do follow the player, we ignore them.
        EverestModuleMetadata cNetMetadata = new EverestModuleMetadata { Name = "CelesteNet.Client", Version = new Version(2, 0) };
        bool cNetExists = Everest.Loader.DependencyLoaded(cNetMetadata);

        // Same precedence as in the follower hook: no sprites and no images, or an entity from
        // that module, means no changes.
        if (!spritesExist && !imagesExist || (cNetExists && holdable.GetType().Module.Name == cNetMetadata.Name)) {
            orig.Invoke(self);
            return;
        }
        
        // Same as in FollowerUpdateOverride.
        if (holdable.Get<EntityDepthFinder>() == null) {
            holdable.Add(new EntityDepthFinder(holdable.Depth));
            Logger.Verbose("FollowerAddons", $"Added new {nameof(EntityDepthFinder)} to {holdable}.");
        }
        EntityDepthFinder depthFinder = holdable.Get<EntityDepthFinder>();
        bool depthFinderExists = depthFinder != null;
        
        if (holdable.Get<EntityScaleManager>() == null) {
            holdable.Add(new EntityScaleManager());
            Logger.Verbose("FollowerAddons", $"Added new {nameof(EntityScaleManager)} to {holdable}.");
        }
        EntityScaleManager scaleManager = holdable.Get<EntityScaleManager>();
        bool scaleManagerExists = scaleManager != null;
        
        if (depthFinderExists && scaleManagerExists) {
            foreach (Sprite holdableSprite in entitySprites) {
                // Uses HoldableScale and HoldableSizeOverride in place of the follower values; 10
                // still means normal size.
                if (Settings.MasterSwitch && Settings.HoldableScale != 10 || Session.HoldableSizeOverride != 1f) {
                    scaleManager.scaleReset = false;
                }
                else {
                    if (!scaleManager.scaleReset) {
                        holdableSprite.Scale = Vector2.One;
                    }
                    scaleManager.scaleReset = true;
                }

                Vector2 spriteScale = Vector2.One;
                // With HoldablesAlwaysSized the session override also applies to holdables nobody
                // is carrying.
                if (Session.HoldableSizeOverride != 1f && (isHeld || Session.HoldablesAlwaysSized)) { 
                    spriteScale = Calc.Approach(holdableSprite.Scale, Vector2.One * Session.HoldableSizeOverride / 10f, 0.25f);
                }
                else if (Settings.MasterSwitch && isHeld) {
                    spriteScale = Calc.Approach(holdableSprite.Scale, Vector2.One * Settings.HoldableScale / 10f, 0.25f);
                }
                if (!scaleManager.scaleReset) {
                    holdableSprite.Scale = spriteScale;
                }
                

                // Same depth bookkeeping as the follower hook, so a holdable dropped after being
                // raised to 10100 returns to its recorded depth.
                if (holdable.Depth != depthFinder.depth && holdable.Depth != 10100)
                    depthFinder.depth = holdable.Depth;
                
                if (Settings.MasterSwitch && Settings.IncreaseDepth && holdableSprite.Scale != Vector2.One && isHeld)
                    holdable.Depth = 10100;
                else
                    holdable.Depth = depthFinder.depth;
            }

            // Same scaling and depth logic for Image components of the holdable.
            foreach (Image holdableImage in entityImages) {
                if (Settings.MasterSwitch && Settings.HoldableScale != 10 || Session.HoldableSizeOverride != 1f) {
                    scaleManager.scaleReset = false;
                }
                else {
                    if (!scaleManager.scaleReset) {
                        holdableImage.Scale = Vector2.One;
                    }
                    scaleManager.scaleReset = true;
                }

                Vector2 imageScale = Vector2.One;
                if (Session.HoldableSizeOverride != 1f && (isHeld || Session.HoldablesAlwaysSized)) {
                    imageScale = Calc.Approach(holdableImage.Scale, Vector2.One * Session.HoldableSizeOverride / 10f, 0.25f);
                }
                else if (Settings.MasterSwitch && isHeld) {
                    imageScale = Calc.Approach(holdableImage.Scale, Vector2.One * Settings.HoldableScale / 10f, 0.25f);
                }
                if (!scaleManager.scaleReset) {
                    holdableImage.Scale = imageScale;
                }
                

                if (holdable.Depth != depthFinder.depth && holdable.Depth != 10100)
                    depthFinder.depth = holdable.Depth;
                
                if (Settings.MasterSwitch && Settings.IncreaseDepth && holdableImage.Scale != Vector2.One && isHeld)
                    holdable.Depth = 10100;
                else
                    holdable.Depth = depthFinder.depth;
            }

            // Trails appear only while the item is held. Theo crystals and jellyfish get default
            // colors; other holdables stay transparent unless a controller names their type.
            if ((Settings.MasterSwitch && Settings.CreateHoldableTrails || Session.HoldableTrails) && isHeld) {
                switch (holdable) {
                    case TheoCrystal:
                        trailColor = Color.ForestGreen;
                        break;
                
                    case Glider:
                        trailColor = Color.CornflowerBlue;
                        break;
                }

                foreach (TrailColorController trailController in holdable.Scene.Entities.FindAll<TrailColorController>()) {
                    if (trailController.entitiesSplit.Contains(holdable.GetType().Name)) {
                        trailColor = trailController.color;
                        break;
                    }
                }

                // Holdable trails are also paused while the follower count is over the buffer that
                // the follower hook tracks.
                if (holdable.SceneAs<Level>().OnInterval(0.1f) && !Session.OverMaxFollowerBuffer)
                    TrailManager.Add(holdable, trailColor);
            }
            
            orig.Invoke(self); // Invokes AFTER all custom code is handled.
        }
        else {
            orig.Invoke(self);
        }
    }

    // The next two functions allow Madeline to do a cool hairfall effect!
    public static void PlayerUpdateHairOverride(On.Celeste.Player.orig_UpdateHair orig, Player self, bool applyGravity) {
        // The inner if belongs to the outer one: gravity on the hair is turned off only when the
        // option is on and the player is in control.
        if (Settings.MasterSwitch && Settings.StopHairFall || Session.StopHairFall)
            if (self.InControl)
                applyGravity = false;
        orig.Invoke(self, applyGravity);
    }

    public static void PlayerHairAfterUpdateOverride(On.Celeste.PlayerHair.orig_AfterUpdate orig, PlayerHair self) {
        // Only hair that belongs to a Player entity is adjusted.
        if (self.Entity is not Player player) {
            orig.Invoke(self);
            return;
        }

        Leader leader = player.Leader;
        if (leader == null) {
            orig.Invoke(self);
            return;
        }

        // Both the leader's past points and the hair nodes must be non-empty for the loop below to
        // have anything to pair.
        if (leader.PastPoints.Count <= 0 || self.Nodes.Count <= 0) {
            orig.Invoke(self);
            return;
        }
        
        if (Settings.MasterSwitch && Settings.StopHairFall || Session.StopHairFall)
            if (player.InControl) {
                // Runs to the smaller count minus one, so the last shared index is left alone.
                // Each node moves a fraction DeltaTime * 2 of its distance toward the matching
                // past point; at 60 updates a second that is about 3% per frame, done before the
                // game's own after-update.
                for (int i = 0; i < Calc.Min(leader.PastPoints.Count, self.Nodes.Count) - 1; i++) {
                    self.Nodes[i] += (leader.PastPoints[i] - self.Nodes[i]) * Engine.DeltaTime * 2f;
                }
            }
        
        orig.Invoke(self);
    }

    // When Madeline dies, some followers (that aren't the berry nearest to the player) will return to the spawnpoint with some flair.
    // Technically you can see the entities go into the bodypart. I don't have the knowledge to fix this though.
    // Code for storing previously held berries is handled by the Leader class.
    public static PlayerDeadBody PlayerDieOverride(On.Celeste.Player.orig_Die orig, Player self, Vector2 direction, bool evenIfInvincible, bool registerDeathInStats) {
        // With the invincibility assist on, nothing here runs and the game's Die handles
        // everything.
        if (!SaveData.Instance.Assists.Invincible) {
            if (Settings.KeepOnDeath && Settings.MasterSwitch || Session.KeepOnDeath) {
                bool foundBerry = false;
                // A golden berry sets foundBerry and, without EvenIfGolden, stops the loop, so
                // followers before it in the list still fly back and those after it do not.
                foreach (Follower follower in self.Leader.Followers) {
                    if (follower.Entity is Strawberry && follower.EntityAs<Strawberry>().Golden) {
                        foundBerry = true;
                        if (!Settings.EvenIfGolden)
                            break;
                    }
                    // Every follower heads to a point 20 pixels above the session's respawn point.
                    Vector2 start = self.SceneAs<Level>().Session.RespawnPoint.Value - new Vector2(0f, 20f);
                    // After 0.15 seconds a curved path is built from the follower's current
                    // position. The bend maps distance 16..120 onto 16..96 pixels, to a random
                    // side. For a distance of 68 the bend is 56 and the tween lasts 0.68 seconds;
                    // past 200 pixels the duration stays at 2 seconds.
                    Alarm.Set(follower.Entity, 0.15f, () => {
                        Vector2 dir = Calc.SafeNormalize(start - follower.Entity.Position);
                        float dist = Vector2.Distance(follower.Entity.Position, start);
                        float bend = Calc.ClampedMap(dist, 16f, 16f * 7.5f, 16f, 16f * 6f);
                        Vector2 winding = start + dir * 16f + Calc.Perpendicular(dir) * bend * Calc.Random.Choose(1, -1);
                        SimpleCurve curve = new SimpleCurve(follower.Entity.Position, start, winding);
                        Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.SineOut, Math.Min(dist / 100f, 2f));
                        tween.Start();
                        tween.OnUpdate = (Tween f) => {
                            follower.Entity.Position = curve.GetPoint(f.Eased);
                        };
                        follower.Entity.Add(tween);
                    });
                }
                // Berries are stored for respawn only when no golden berry was found, or when
                // EvenIfGolden allows it.
                if (!foundBerry || Settings.EvenIfGolden) {
                    Leader.StoreStrawberries(self.Leader);
                }
            }
            // Resets the strawberries the player previously got this checkpoint if the setting is OFF.
            else if (self.Leader.Followers != null) {
                foreach (Follower follower in self.Leader.Followers) {
                    if (follower.Entity is Strawberry && !follower.EntityAs<Strawberry>().collected) {
                        (self.Scene as Level).Session.DoNotLoad.Remove(follower.EntityAs<Strawberry>().ID);
                    }
                }

                Session.StoredStrawberries.Clear();
            }
        }
        // The game's death logic always runs last, after the followers have been scheduled to fly
        // back.
        return orig.Invoke(self, direction, evenIfInvincible, registerDeathInStats);
    }

    // See above.
    public static void PlayerRespawnOverride(Player player) {
        // Runs on every player spawn, but restores nothing unless keeping on death is enabled and
        // berries were stored by the death hook.
        if (Settings.MasterSwitch && Settings.KeepOnDeath || Session.KeepOnDeath) {
            player.Leader.PastPoints.Clear(); // Stops an error due to this list having values potention null when saved.
            
            if (Leader.storedBerries != null) {
                int maxBuffer = Settings.MaxFollowersBuffer;
                    
                // Only warns; all stored berries are still restored even when the count reaches
                // the buffer.
                if (Leader.storedBerries.Count >= maxBuffer) {
                    Logger.Warn("FollowerAddons", $"Restored {Leader.storedBerries.Count} of {maxBuffer} max strawberries. Collecting large amounts of strawberries at once may cause performance issues!");
                }
                // Why did I decide to hardcode this value in?
                // It's better than leaving the value unset I guess? I hope?
                for (int i = 0; i < Leader.storedBerries.Count; i++) {
                    // Indexes storedOffsets by position, so it must already hold at least as many
                    // entries as storedBerries.
                    Leader.storedOffsets[i] = new Vector2(0f, -20f);
                }
                    
                // Both lists are cleared after restoring so that a later spawn does not restore
                // the same berries again.
                Leader.RestoreStrawberries(player.Leader);
                Leader.storedOffsets.Clear();
                Leader.storedBerries.Clear();
            }
        }
    }

    // For disabling collecting 4th crystal hearts.
    public static void CrystalHeartCollectOverride(On.Celeste.HeartGem.orig_Collect orig, HeartGem self, Player player) {
        // The heart is collected normally only when neither the setting (under MasterSwitch) nor
        // the session flag blocks it.
        if (!Settings.MasterSwitch || !Settings.StopHeartCollect) {
            if (!Session.StopHeartCollect) {
                if (self.SceneAs<Level>().Session.MapData.Meta == null) {
                    orig.Invoke(self, player);
                    return;
                }
                
                // When the map metadata sets HeartIsEnd, the collect-override flag takes that
                // value before collection and keeps it after this call.
                if (self.SceneAs<Level>().Session.MapData.Meta.HeartIsEnd.HasValue)
                    Session.StrawberriesOverrideCollect = self.SceneAs<Level>().Session.MapData.Meta.HeartIsEnd.Value;
                orig.Invoke(self, player);
                return;
            }
        }
        // Instead of collecting the heart, bounce the player off it.
        Audio.Play("event:/game/general/assist_dreamblockbounce", self.Position);
        player.PointBounce(self.Center);
        self.moveWiggler.Start();
        self.ScaleWiggler.Start();
        // The wiggle points from the player toward the heart, falling back to UnitY when their
        // centers coincide.
        self.moveWiggleDir = Calc.SafeNormalize(self.Center - player.Center, Vector2.UnitY);
    }

    // Applies to the strawberry pickup sound. Will not play if over the MaxFollowersBuffer limit.
    public static EventInstance AudioCreateInstanceOverride(On.Celeste.Audio.orig_CreateInstance orig, string path, Vector2? position) {
        // Only this one event is suppressed, and only over the buffer; callers then receive null
        // instead of an instance.
        if (path == "event:/game/general/strawberry_get" && Session.OverMaxFollowerBuffer)
            return null;
        return orig.Invoke(path, position);
    }

    // The "session-based strawberries" feature comes handy here, as we add all strawberry keys that were added followers onto the player previously.
    // Keys are saved to Session (Filename of where they are located + index of strawberry)
    // Keys are deleted for these cases:
    // (1) Player got the berry and died (ignoring the RestoreStrawberry function)
    // (2) Player has 2 strawberries with the same key (Keys are not unique, 2 same key berries can spawn next to each other)
    // (3) Player is no longer holding a berry (CollectAll special event trigger) and other bookkeeping stuff that requires me to update support
    public static void LoadLevelOverride(On.Celeste.Level.orig_LoadLevel orig, Level self, Player.IntroTypes playerIntro, bool isFromLoader) {
        // The game's level load runs first so that the player entity exists before it is looked
        // up.
        orig.Invoke(self, playerIntro, isFromLoader);
        Player player = self.Entities.FindFirst<Player>();
        // Duplicate keys are collapsed, so two stored berries sharing a key produce a single
        // recreated berry.
        List<string> storedStrawberries = Session.StoredStrawberries.Distinct().ToList(); // Distinct accounts for case 2 of key deletion.

        // Berries are recreated only on a load from the loader, with the feature and MasterSwitch
        // on and a player present.
        if (!Settings.SessionStrawberries || !Settings.MasterSwitch || !isFromLoader || player == null || storedStrawberries == null) {
            // For some reason Strawberry keys being applied on startup makes them disappear when backtracking to previous rooms until you leave again.
            return;
        }
        
        for (int i = 0; i < storedStrawberries.Count; i++) {
            // Each recreated berry spawns at the player's position with empty entity data and an
            // ID that carries only the stored key.
            Strawberry strawberry = new Strawberry(new EntityData(), player.Position, new EntityID { Key = storedStrawberries[i] });
            self.Add(strawberry);
        }
    }

    // Custom components used by some of the overrides.
    public class EntityDepthFinder : Component {
        /// <summary>
        /// The entity's own depth, kept apart from the 10100 the hooks assign, so it can be
        /// restored.
        /// </summary>
        public int depth;

        public EntityDepthFinder(int depth) : base(false, false) {
            this.depth = depth;
        }
    }
    
    /// <summary>
    /// Also data-only; scaleReset is true once scaling has been switched off and the scale has been
    /// put back to One.
    /// </summary>
    public class EntityScaleManager : Component {
        public bool scaleReset;

        public EntityScaleManager(bool scaleReset = false) : base(false, false) {
            this.scaleReset = scaleReset;
        }
    }
}
