/*
 * BepInEx entry point that declares two hard dependencies. On Awake it stores itself and a log
 * source in statics, binds config, then applies Harmony patches from four patch classes.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using EvmeRen.Patches;

namespace EvmeRen;

[BepInDependency(DawnLibGUID, DependencyFlags.HardDependency)]
[BepInDependency(DuskGUID, DependencyFlags.HardDependency)]
[BepInPlugin(modGUID, modName, modVersion)]
public class Plugin : BaseUnityPlugin {
    public const string modGUID = "LordaVex.Lib";
    private const string modName = "EvmeRen";
    private const string modVersion = "0.0.8";
    private const string DawnLibGUID = "com.github.teamxiaolan.dawnlib";
    private const string DuskGUID = "com.github.teamxiaolan.dawnlib.dusk";
    private readonly Harmony _harmony = new(modGUID);
    internal static ManualLogSource mls = null!;
    internal static Plugin instance = null!;

    private void Awake() {
        instance = this;
        // Must come before any Log call, since every Log method writes through mls.
        mls = Logger.CreateLogSource(modGUID);
        // Bound before patching, so any Log.Debug call from patched code finds a config entry to
        // read.
        ConfigManager.Bind(Config);
        _harmony.PatchAll(typeof(GameNetworkManagerPatches));
        _harmony.PatchAll(typeof(ShipBoundPatches));
        _harmony.PatchAll(typeof(ShipBuildModeManagerPatches));
        _harmony.PatchAll(typeof(StartOfRoundPatches));
        mls.LogInfo("EvmeRen loaded");
    }
}
