/*
 * Holds the mod's user settings and builds its options menu: a master switch and three submenus
 * for leniency, cosmetic and experimental options. Everest calls each Create<Property>Entry method
 * in place of the default entry for that property, so the Dummy properties exist only to host a
 * submenu and are never saved. Each menu item writes straight back to its property. The item
 * references are kept so the MasterSwitch setter can enable or disable the submenus later.
 * Properties marked SettingIgnore appear only through these submenus.
 */
using System;
using Celeste.Mod.UI;
using Microsoft.Xna.Framework;
using FMOD.Studio;
using Monocle;
using YamlDotNet.Serialization;
using static Celeste.Mod.FollowerAddons.FollowerAddonsModule;

namespace Celeste.Mod.FollowerAddons;

public class FollowerAddonsModuleSettings : EverestModuleSettings
{
    /// <summary>
    /// Not written to the settings file; it holds run-time state only.
    /// </summary>
    [YamlIgnore]
    public bool CelesteNetLoaded = false;

    /// <summary>
    /// CollectSpeed stores an index into these values, so reordering or inserting members changes
    /// what saved numbers mean: 0 is Default, 1 is Prevent and 2 is Instant.
    /// </summary>
    public enum CollectSpeeds
    {
        Default,
        Prevent,
        Instant
    }

    /// <summary>
    /// Saved as a plain int index into CollectSpeeds; the leniency slider limits it to 0..2.
    /// </summary>
    public int CollectSpeed { get; set; }

    [SettingIgnore]
    public bool KeepOnDeath { get; set; }

    [SettingIgnore]
    public bool StopSeedPopping { get; set; }

    [SettingIgnore]
    public bool StopHairFall { get; set; }

    [SettingIgnore]
    public bool StopHeartCollect { get; set; }

    [SettingIgnore]
    public bool EvenIfGolden { get; set; }

    [SettingIgnore]
    public bool SessionStrawberries { get; set; }

    /// <summary>
    /// Trails default to on and both scales default to 10, which the sliders show as 1x.
    /// </summary>
    [SettingIgnore]
    public bool CreateFollowerTrails { get; set; } = true;
    [SettingIgnore]
    public int FollowerScale { get; set; } = 10;
    [SettingIgnore]
    public bool CreateHoldableTrails { get; set; } = true;
    [SettingIgnore]
    public int HoldableScale { get; set; } = 10;

    [SettingIgnore]
    public bool IncreaseDepth { get; set; } = true;
    /// <summary>
    /// Defaults to 10; its slider allows 0 to 100.
    /// </summary>
    [SettingIgnore]
    public int MaxFollowersBuffer { get; set; } = 10;

    /// <summary>
    /// Menu item references, filled only when the Create methods run; they stay null until then.
    /// </summary>
    private TextMenu.Slider CollectSpeedEntry;
    private TextMenu.OnOff KeepOnDeathEntry;
    private TextMenu.OnOff StopSeedPoppingEntry;
    private TextMenu.OnOff CreateFollowerTrailsEntry;
    private TextMenu.Slider FollowerScaleEntry;
    private TextMenu.OnOff CreateHoldableTrailsEntry;
    private TextMenu.Slider HoldableScaleEntry;
    private TextMenu.OnOff StopHairFallEntry;
    private TextMenu.OnOff IncreaseDepthEntry;
    private TextMenu.OnOff StopHeartCollectEntry;
    private TextMenu.OnOff EvenIfGoldenEntry;
    private TextMenu.Slider MaxFollowersBufferEntry;
    private TextMenu.OnOff SessionStrawberriesEntry;

    private bool _MasterSwitch;
    private TextMenu.OnOff MasterSwitchEntry;
    /// <summary>
    /// Setting this recolours the master item and enables or disables all three submenus together.
    /// Each item is null-checked because the value can be loaded or changed before any menu has
    /// been built.
    /// </summary>
    public bool MasterSwitch {
        get => _MasterSwitch;
        set {
            _MasterSwitch = value;
            if (MasterSwitchEntry != null) {
                // Green when on, red when off.
                MasterSwitchEntry.UnselectedColor = value ? Color.LawnGreen : Color.Red * 3f;
            }

            if (LeniencyOptionsEntry != null) {
                LeniencyOptionsEntry.Disabled = !value;
            }

            if (CosmeticOptionsEntry != null) {
                CosmeticOptionsEntry.Disabled = !value;
            }

            if (ExperimentalOptionsEntry != null) {
                ExperimentalOptionsEntry.Disabled = !value;
            }
        }
    }

    /// <summary>
    /// Adds the master toggle directly to the main menu rather than to a submenu, so it stays
    /// selectable while the submenus are disabled.
    /// </summary>
    public void CreateMasterSwitchEntry(TextMenu menu, bool inGame) {
        menu.Add(MasterSwitchEntry = new TextMenu.OnOff(Dialog.Clean("MODSETTING_MASTERSWITCH"), MasterSwitch));
        // The initial colour is set here because the setter ran before this item existed.
        MasterSwitchEntry.UnselectedColor = MasterSwitch ? Color.LawnGreen : Color.Red * 3f;

        MasterSwitchEntry.Change((bool master) => {
            MasterSwitch = master;
        });
        MasterSwitchEntry.AddDescription(menu, Dialog.Clean("MODSETTING_MASTERSWITCH_CONTEXT"));
    }

    private TextMenuExt.SubMenu LeniencyOptionsEntry;

    /// <summary>
    /// Not saved; it exists only so Everest calls CreateLeniencyOptionsDummyEntry for it.
    /// </summary>
    [YamlIgnore]
    public bool LeniencyOptionsDummy { get; set; }

    public void CreateLeniencyOptionsDummyEntry(TextMenu menu, bool inGame) {
        LeniencyOptionsEntry = new TextMenuExt.SubMenu(Dialog.Clean("MODMENU_LENIENCYOPTIONS"), false);
        // Disabled state follows MasterSwitch as it is when the menu is built; later changes come
        // through the setter.
        LeniencyOptionsEntry.Disabled = !MasterSwitch;
        menu.Add(LeniencyOptionsEntry);

        // Array.Sort orders enum values by their underlying numbers, so slider index i is the i-th
        // member. For example, index 1 shows the dialog key
        // MODSETTING_STRAWBERRYCOLLECTSPEED_PREVENT.
        var enumValues = Enum.GetValues(typeof(CollectSpeeds));
        Array.Sort(enumValues);
        // Range is 0 to member count minus one, so 0..2 with three members.
        LeniencyOptionsEntry.Add(CollectSpeedEntry = new TextMenu.Slider(Dialog.Clean("MODSETTING_STRAWBERRYCOLLECTSPEED"), (int i) => Dialog.Clean($"MODSETTING_STRAWBERRYCOLLECTSPEED_{enumValues.GetValue(i)}".ToUpper()), 0, enumValues.Length - 1, CollectSpeed));
        CollectSpeedEntry.Change((int speed) => {
            CollectSpeed = speed;
        });

        LeniencyOptionsEntry.Add(KeepOnDeathEntry = new TextMenu.OnOff(Dialog.Clean("MODSETTING_KEEPONDEATH"), KeepOnDeath));
        // Each handler copies the new value straight into its property, which Everest saves with
        // the other settings.
        KeepOnDeathEntry.Change((bool keepOnDeath) => {
            KeepOnDeath = keepOnDeath;
        });

        LeniencyOptionsEntry.Add(StopSeedPoppingEntry = new TextMenu.OnOff(Dialog.Clean("MODSETTING_STOPSEEDPOPPING"), StopSeedPopping));
        StopSeedPoppingEntry.Change((bool stopPop) => {
            StopSeedPopping = stopPop;
        });

        // The label pluralises by count: 1 shows "1 Follower", 5 shows "5 Followers".
        LeniencyOptionsEntry.Add(MaxFollowersBufferEntry = new TextMenu.Slider(Dialog.Clean("MODSETTING_FOLLOWERSBUFFER"), (int i) => $"{i} Follower{(i == 1 ? "" : "s")}", 0, 100, MaxFollowersBuffer));
        MaxFollowersBufferEntry.Change((int maxFollowers) => {
            MaxFollowersBuffer = maxFollowers;
        }); MaxFollowersBufferEntry.AddDescription(LeniencyOptionsEntry, menu, Dialog.Clean("MODSETTING_FOLLOWERSBUFFER_CONTEXT"));
    }

    private TextMenuExt.SubMenu CosmeticOptionsEntry;

    [YamlIgnore]
    public bool CosmeticOptionsDummy { get; set; }

    /// <summary>
    /// Builds the cosmetic submenu in four headed groups: follower, holdable, player and other.
    /// </summary>
    public void CreateCosmeticOptionsDummyEntry(TextMenu menu, bool inGame) {
        CosmeticOptionsEntry = new TextMenuExt.SubMenu(Dialog.Clean("MODMENU_COSMETICOPTIONS"), false);
        CosmeticOptionsEntry.Disabled = !MasterSwitch;
        menu.Add(CosmeticOptionsEntry);

        CosmeticOptionsEntry.Add(new TextMenu.SubHeader(Dialog.Clean("MODSETTING_HEADER_FOLLOWER"), false));

        CosmeticOptionsEntry.Add(CreateFollowerTrailsEntry = new TextMenu.OnOff(Dialog.Clean("MODSETTING_CREATEFOLLOWERTRAILS"), CreateFollowerTrails));
        CreateFollowerTrailsEntry.Change((bool createTrail) => {
            CreateFollowerTrails = createTrail;
        });

        // Scale is stored as tenths: the slider runs -100..100 and shows i/10, so 10 reads "1x",
        // 25 reads "2.5x" and -5 reads "-0.5x".
        CosmeticOptionsEntry.Add(FollowerScaleEntry = new TextMenu.Slider(Dialog.Clean("MODSETTING_FOLLOWERSCALE"), (int i) => $"{i / 10f}x", -100, 100, FollowerScale));
        FollowerScaleEntry.Change((int scale) => {
            FollowerScale = scale;
        });

        CosmeticOptionsEntry.Add(new TextMenu.SubHeader(Dialog.Clean("MODSETTING_HEADER_HOLDABLE"), false));
        CosmeticOptionsEntry.Add(CreateHoldableTrailsEntry = new TextMenu.OnOff(Dialog.Clean("MODSETTING_CREATEHOLDABLETRAILS"), CreateHoldableTrails));
        CreateHoldableTrailsEntry.Change((bool createTrail) => {
            CreateHoldableTrails = createTrail;
        });

        // Uses the same tenths encoding as FollowerScale.
        CosmeticOptionsEntry.Add(HoldableScaleEntry = new TextMenu.Slider(Dialog.Clean("MODSETTING_HOLDABLESCALE"), (int i) => $"{i / 10f}x", -100, 100, HoldableScale));
        HoldableScaleEntry.Change((int scale) => {
            HoldableScale = scale;
        });

        CosmeticOptionsEntry.Add(new TextMenu.SubHeader(Dialog.Clean("MODSETTING_HEADER_PLAYER"), false));

        CosmeticOptionsEntry.Add(StopHairFallEntry = new TextMenu.OnOff(Dialog.Clean("MODSETTING_STOPHAIRFALL"), StopHairFall));
        StopHairFallEntry.Change((bool fall) => {
            StopHairFall = fall;
        });

        CosmeticOptionsEntry.Add(new TextMenu.SubHeader(Dialog.Clean("MODSETTING_HEADER_OTHER"), false));

        // Change returns the item, so the description is chained onto the same call and attached
        // within this submenu.
        CosmeticOptionsEntry.Add(IncreaseDepthEntry = new TextMenu.OnOff(Dialog.Clean("MODSETTING_INCREASEDEPTH"), IncreaseDepth));
        IncreaseDepthEntry.Change((bool increase) => {
            IncreaseDepth = increase;
        }).AddDescription(CosmeticOptionsEntry, menu, Dialog.Clean("MODSETTING_INCREASEDEPTH_CONTEXT"));
        
        CosmeticOptionsEntry.Add(StopHeartCollectEntry = new TextMenu.OnOff(Dialog.Clean("MODSETTING_STOPHEARTCOLLECT"), StopHeartCollect));
        StopHeartCollectEntry.Change((bool stopCollect) => {
            StopHeartCollect = stopCollect;
        });
    }

    private TextMenuExt.SubMenu ExperimentalOptionsEntry;

    [YamlIgnore]
    public bool ExperimentalOptionsDummy { get; set; }

    /// <summary>
    /// Builds the experimental submenu with two toggles, each followed by its own description line.
    /// </summary>
    public void CreateExperimentalOptionsDummyEntry(TextMenu menu, bool inGame) {
        ExperimentalOptionsEntry = new TextMenuExt.SubMenu(Dialog.Clean("MODMENU_EXPERIMENTALOPTIONS"), false);
        ExperimentalOptionsEntry.Disabled = !MasterSwitch;
        menu.Add(ExperimentalOptionsEntry);

        ExperimentalOptionsEntry.Add(EvenIfGoldenEntry = new TextMenu.OnOff(Dialog.Clean("MODSETTING_EVENIFGOLDEN"), EvenIfGolden));
        EvenIfGoldenEntry.AddDescription(ExperimentalOptionsEntry, menu, Dialog.Clean("MODSETTING_EVENIFGOLDEN_CONTEXT"));
        EvenIfGoldenEntry.Change((bool doOverride) => {
            EvenIfGolden = doOverride;
        });

        ExperimentalOptionsEntry.Add(SessionStrawberriesEntry = new TextMenu.OnOff(Dialog.Clean("MODSETTING_SESSIONSTRAWBERRIES"), SessionStrawberries));
        SessionStrawberriesEntry.AddDescription(ExperimentalOptionsEntry, menu, Dialog.Clean("MODSETTING_SESSIONSTRAWBERRIES_CONTEXT"));
        SessionStrawberriesEntry.Change((bool save) => {
            SessionStrawberries = save;
        });
    }
}
