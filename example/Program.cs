// The start: does only the host's part, the way the loader and the game would, on the stand-in in
// stubs/. It loads the module, builds its options menu, lets a Player carry a strawberry with the
// master switch on and FollowerScale 15, prints what the mod did, and unloads the module.
using System;
using System.Collections.Generic;
using System.IO;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.FollowerAddons;
using Celeste.Mod.UI;
using Microsoft.Xna.Framework;
using Monocle;

FollowerAddonsModule module = new() { Metadata = new EverestModuleMetadata { Name = "FollowerAddons", Version = new Version(1, 0, 0) } };
Everest.Modules.Add(module);
module._Settings = (EverestModuleSettings) Activator.CreateInstance(module.SettingsType);
module._Session = (EverestModuleSession) Activator.CreateInstance(module.SessionType);
module.Load();

Console.WriteLine("Options menu:");
TextMenu menu = new();
module.CreateModMenu(menu, false);
PrintItems(menu.Items, "  ");
string settingsPath = Path.Combine(Path.GetTempPath(), "FollowerAddons-settings.yaml");
module.SaveSettings(settingsPath);
Console.WriteLine($"Settings saved to {settingsPath}");

Level level = new();
level.Session.Level = "a-00";
level.Session.RespawnPoint = new Vector2(100f, 200f);
level.LoadLevel(Player.IntroTypes.Respawn, true);
Player player = level.Tracker.GetEntity<Player>();

Strawberry berry = new(new EntityData { Position = new Vector2(120f, 200f) }, Vector2.Zero, new EntityID("a-00", 1));
berry.Add(new Sprite());
level.Add(berry);
berry.OnPlayer(player);

FollowerAddonsModule.Settings.MasterSwitch = true;
FollowerAddonsModule.Settings.FollowerScale = 15;
for (int frame = 1; frame <= 30; frame++) {
    level.Update();
    if (frame <= 4)
        Console.WriteLine($"Frame {frame}: berry scale {berry.Get<Sprite>().Scale.X}, depth {berry.Depth}");
}
Console.WriteLine($"After 30 frames: berry scale {berry.Get<Sprite>().Scale.X}, depth {berry.Depth}, trail snapshots {TrailManager.Snapshots.Count}");

// A trigger made from map data by its name, as the loader makes it; the player walks into it.
EntityData triggerData = new() { Name = "FollowerAddons/CustomRegisterAreaCompleteTrigger", ID = 7 };
triggerData.Values["collectStrawberries"] = true;
Trigger trigger = (Trigger) level.LoadCustomEntity(triggerData, Vector2.Zero);
trigger.OnEnter(player);
Console.WriteLine($"{trigger.GetType().Name} collected the berry: {berry.collected}; session strawberries: {level.Session.Strawberries.Count}");

module.Unload();

static void PrintItems(List<TextMenu.Item> items, string indent) {
    foreach (TextMenu.Item item in items) {
        string value = item switch {
            TextMenu.Option<bool> onOff => $": {onOff.Values[onOff.Index].Label}",
            TextMenu.Option<int> slider => $": {slider.Values[slider.Index].Label}",
            _ => ""
        };
        string kind = item is TextMenu.Description ? "  (description) " : "";
        Console.WriteLine($"{indent}{kind}{item.Label}{value}{(item.Disabled ? " [disabled]" : "")}");
        if (item is TextMenuExt.SubMenu subMenu)
            PrintItems(subMenu.Items, indent + "    ");
    }
}
