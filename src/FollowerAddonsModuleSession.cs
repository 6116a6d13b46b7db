/*
 * Per-session state that this program's triggers write on enter and leave. Every flag starts
 * false, and both size overrides start at 1, the value the size triggers restore on leave.
 */
using System.Collections.Generic;

namespace Celeste.Mod.FollowerAddons;

public class FollowerAddonsModuleSession : EverestModuleSession
{
    public bool StrawberriesOverrideCollect = false;
    public bool StopCollect = false;
    public bool KeepOnDeath = false;
    public bool FollowersAlwaysSized = false;
    public bool FollowerTrails = false;
    public bool HoldablesAlwaysSized = false;
    public bool HoldableTrails = false;
    public bool OverMaxFollowerBuffer = false;
    public bool StopSeedPopping = false;
    public bool StopHairFall = false;
    public bool StopHeartCollect = false;
    public float FollowerSizeOverride = 1f;
    public float HoldableSizeOverride = 1f;
    public List<string> StoredStrawberries = new();
}
