/*
 * Builds the mod's options menu through Module.CreateModMenu and checks its English labels, its
 * layout, how each option writes to Settings, and how settings survive a YAML save and load. The
 * top level holds the master switch and three submenus, which the tests find by type. Option picks
 * an option inside a submenu by its exact label; Single throws if no option or more than one
 * option has that label.
 */
using System.IO;
using System.Linq;
using Celeste;
using Celeste.Mod.FollowerAddons;
using Celeste.Mod.UI;
using Microsoft.Xna.Framework;
using Xunit;

namespace FollowerAddons.Tests;

public class MenuTests : Host {
    private TextMenu BuildMenu() {
        TextMenu menu = new();
        Module.CreateModMenu(menu, false);
        return menu;
    }

    private static TextMenu.Option<T> Option<T>(TextMenuExt.SubMenu subMenu, string label) {
        return subMenu.Items.OfType<TextMenu.Option<T>>().Single(option => option.Label == label);
    }

    [Fact]
    public void MenuShowsEveryOptionInEnglishAndEachChangeSetsItsSetting() {
        TextMenu menu = BuildMenu();
        // Description items are left out because they carry labels of their own.
        Assert.Equal(new[] { "Enable Follower Addons", "Leniency Options", "Cosmetic Options", "Experimental Options" },
            menu.Items.Where(item => item is not TextMenu.Description).Select(item => item.Label));
        TextMenuExt.SubMenu[] subMenus = menu.Items.OfType<TextMenuExt.SubMenu>().ToArray();
        // These counts include each submenu's description items.
        Assert.Equal(new[] { 5, 12, 4 }, subMenus.Select(subMenu => subMenu.Items.Count));
        // A label starting with "MOD" would be a dialog key that was never turned into English
        // text.
        Assert.DoesNotContain(menu.Items.Concat(subMenus.SelectMany(subMenu => subMenu.Items)), item => item.Label.StartsWith("MOD"));
        // A description item must come directly after "Increase Depth".
        Assert.IsType<TextMenu.Description>(subMenus[1].Items[subMenus[1].Items.FindIndex(item => item.Label == "Increase Depth") + 1]);

        TextMenu.Option<int> collectSpeed = Option<int>(subMenus[0], "Strawberry Collect Speed");
        Assert.Equal(new[] { "DEFAULT", "PREVENT", "INSTANT" }, collectSpeed.Values.Select(value => value.Label));
        // One step from DEFAULT reaches PREVENT, which is stored as 1.
        collectSpeed.Move(1);
        Assert.Equal(1, Settings.CollectSpeed);
        Assert.Equal("1 Follower", Option<int>(subMenus[0], "Max Followers").Values[1].Label);
        Assert.Equal("2 Followers", Option<int>(subMenus[0], "Max Followers").Values[2].Label);
        TextMenu.Option<int> followerScale = Option<int>(subMenus[1], "Follower Scale");
        // After five steps the label reads "1.5x" while the stored value is 15, so the label shows
        // the stored value divided by ten.
        followerScale.Move(5);
        Assert.Equal("1.5x", followerScale.Values[followerScale.Index].Label);
        Assert.Equal(15, Settings.FollowerScale);
        Option<bool>(subMenus[2], "Session Strawberries").Move(1);
        Assert.True(Settings.SessionStrawberries);
    }

    [Fact]
    public void MasterSwitchColoursItselfAndDisablesTheSubmenus() {
        TextMenu menu = BuildMenu();
        TextMenu.OnOff master = (TextMenu.OnOff) menu.Items[0];
        TextMenuExt.SubMenu[] subMenus = menu.Items.OfType<TextMenuExt.SubMenu>().ToArray();
        // MasterSwitch starts off, so every submenu starts disabled.
        Assert.All(subMenus, subMenu => Assert.True(subMenu.Disabled));

        master.Move(1);
        Assert.True(Settings.MasterSwitch);
        Assert.Equal(Color.LawnGreen, master.UnselectedColor);
        Assert.All(subMenus, subMenu => Assert.False(subMenu.Disabled));

        master.Move(-1);
        Assert.False(Settings.MasterSwitch);
        Assert.Equal(Color.Red, master.UnselectedColor);
        Assert.All(subMenus, subMenu => Assert.True(subMenu.Disabled));
    }

    [Fact]
    public void SettingsSaveAndLoadAsYamlWithoutIgnoredMembers() {
        Settings.MasterSwitch = true;
        // A negative scale such as -25 must survive the round trip unchanged.
        Settings.FollowerScale = -25;
        Settings.KeepOnDeath = true;
        // The dummy flag is set to true but is not written to the file. Reading it back as false
        // shows the loaded settings were rebuilt from the file.
        Settings.LeniencyOptionsDummy = true;
        string path = Path.GetTempFileName();
        Module.SaveSettings(path);
        string yaml = File.ReadAllText(path);
        Assert.DoesNotContain("Dummy", yaml);
        Assert.DoesNotContain("CelesteNetLoaded", yaml);

        Module.LoadSettings(path);
        File.Delete(path);
        // LoadSettings leaves its result in Module._Settings, which is why it is read back through
        // a cast.
        FollowerAddonsModuleSettings loaded = (FollowerAddonsModuleSettings) Module._Settings;
        Assert.True(loaded.MasterSwitch && loaded.KeepOnDeath);
        Assert.Equal(-25, loaded.FollowerScale);
        Assert.False(loaded.LeniencyOptionsDummy);
    }
}
