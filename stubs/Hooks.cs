// Stand-in for the loader's generated hook classes, which can't be had here: for each game method
// that src/ hooks, the orig_/hook_ delegates and an event; `+=` adds a hook and `-=` removes it.
// The stand-in's method runs its chain: the last hook added is called first, and each orig calls
// the next one, down to the method's plain body. With none attached only the body runs.
using System;
using Microsoft.Xna.Framework;
using FMOD.Studio;
using Game = Celeste;

namespace On.Celeste;

internal static class HookChain {
    /// <summary>Wraps the plain body in each attached hook, the first added innermost.</summary>
    public static T Build<T>(Delegate hooks, T body, Func<Delegate, T, T> wrap) {
        foreach (Delegate hook in hooks?.GetInvocationList() ?? Array.Empty<Delegate>())
            body = wrap(hook, body);
        return body;
    }
}

public static class Follower {
    public delegate void orig_Update(Game.Follower self);
    public delegate void hook_Update(orig_Update orig, Game.Follower self);
    public static event hook_Update Update;

    internal static orig_Update UpdateChain(orig_Update body) => HookChain.Build(Update, body, (hook, orig) => self => ((hook_Update) hook)(orig, self));
}

public static class Strawberry {
    public delegate void orig_OnCollect(Game.Strawberry self);
    public delegate void hook_OnCollect(orig_OnCollect orig, Game.Strawberry self);
    public static event hook_OnCollect OnCollect;

    public delegate void orig_Update(Game.Strawberry self);
    public delegate void hook_Update(orig_Update orig, Game.Strawberry self);
    public static event hook_Update Update;

    public delegate void orig_OnPlayer(Game.Strawberry self, Game.Player player);
    public delegate void hook_OnPlayer(orig_OnPlayer orig, Game.Strawberry self, Game.Player player);
    public static event hook_OnPlayer OnPlayer;

    internal static orig_OnCollect OnCollectChain(orig_OnCollect body) => HookChain.Build(OnCollect, body, (hook, orig) => self => ((hook_OnCollect) hook)(orig, self));

    internal static orig_Update UpdateChain(orig_Update body) => HookChain.Build(Update, body, (hook, orig) => self => ((hook_Update) hook)(orig, self));

    internal static orig_OnPlayer OnPlayerChain(orig_OnPlayer body) => HookChain.Build(OnPlayer, body, (hook, orig) => (self, player) => ((hook_OnPlayer) hook)(orig, self, player));
}

public static class StrawberrySeed {
    public delegate void orig_Update(Game.StrawberrySeed self);
    public delegate void hook_Update(orig_Update orig, Game.StrawberrySeed self);
    public static event hook_Update Update;

    internal static orig_Update UpdateChain(orig_Update body) => HookChain.Build(Update, body, (hook, orig) => self => ((hook_Update) hook)(orig, self));
}

public static class Level {
    public delegate void orig_RegisterAreaComplete(Game.Level self);
    public delegate void hook_RegisterAreaComplete(orig_RegisterAreaComplete orig, Game.Level self);
    public static event hook_RegisterAreaComplete RegisterAreaComplete;

    public delegate void orig_LoadLevel(Game.Level self, Game.Player.IntroTypes playerIntro, bool isFromLoader);
    public delegate void hook_LoadLevel(orig_LoadLevel orig, Game.Level self, Game.Player.IntroTypes playerIntro, bool isFromLoader);
    public static event hook_LoadLevel LoadLevel;

    internal static orig_RegisterAreaComplete RegisterAreaCompleteChain(orig_RegisterAreaComplete body) => HookChain.Build(RegisterAreaComplete, body, (hook, orig) => self => ((hook_RegisterAreaComplete) hook)(orig, self));

    internal static orig_LoadLevel LoadLevelChain(orig_LoadLevel body) => HookChain.Build(LoadLevel, body, (hook, orig) => (self, intro, fromLoader) => ((hook_LoadLevel) hook)(orig, self, intro, fromLoader));
}

public static class Holdable {
    public delegate void orig_Update(Game.Holdable self);
    public delegate void hook_Update(orig_Update orig, Game.Holdable self);
    public static event hook_Update Update;

    internal static orig_Update UpdateChain(orig_Update body) => HookChain.Build(Update, body, (hook, orig) => self => ((hook_Update) hook)(orig, self));
}

public static class Player {
    public delegate void orig_UpdateHair(Game.Player self, bool applyGravity);
    public delegate void hook_UpdateHair(orig_UpdateHair orig, Game.Player self, bool applyGravity);
    public static event hook_UpdateHair UpdateHair;

    public delegate Game.PlayerDeadBody orig_Die(Game.Player self, Vector2 direction, bool evenIfInvincible, bool registerDeathInStats);
    public delegate Game.PlayerDeadBody hook_Die(orig_Die orig, Game.Player self, Vector2 direction, bool evenIfInvincible, bool registerDeathInStats);
    public static event hook_Die Die;

    internal static orig_UpdateHair UpdateHairChain(orig_UpdateHair body) => HookChain.Build(UpdateHair, body, (hook, orig) => (self, gravity) => ((hook_UpdateHair) hook)(orig, self, gravity));

    internal static orig_Die DieChain(orig_Die body) => HookChain.Build(Die, body, (hook, orig) => (self, direction, even, register) => ((hook_Die) hook)(orig, self, direction, even, register));
}

public static class PlayerHair {
    public delegate void orig_AfterUpdate(Game.PlayerHair self);
    public delegate void hook_AfterUpdate(orig_AfterUpdate orig, Game.PlayerHair self);
    public static event hook_AfterUpdate AfterUpdate;

    internal static orig_AfterUpdate AfterUpdateChain(orig_AfterUpdate body) => HookChain.Build(AfterUpdate, body, (hook, orig) => self => ((hook_AfterUpdate) hook)(orig, self));
}

public static class HeartGem {
    public delegate void orig_Collect(Game.HeartGem self, Game.Player player);
    public delegate void hook_Collect(orig_Collect orig, Game.HeartGem self, Game.Player player);
    public static event hook_Collect Collect;

    internal static orig_Collect CollectChain(orig_Collect body) => HookChain.Build(Collect, body, (hook, orig) => (self, player) => ((hook_Collect) hook)(orig, self, player));
}

public static class Audio {
    public delegate EventInstance orig_CreateInstance(string path, Vector2? position);
    public delegate EventInstance hook_CreateInstance(orig_CreateInstance orig, string path, Vector2? position);
    public static event hook_CreateInstance CreateInstance;

    internal static orig_CreateInstance CreateInstanceChain(orig_CreateInstance body) => HookChain.Build(CreateInstance, body, (hook, orig) => (path, position) => ((hook_CreateInstance) hook)(orig, path, position));
}
