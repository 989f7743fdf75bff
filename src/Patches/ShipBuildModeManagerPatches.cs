/*
 * While build mode's Update runs, swaps only the ship's inner room bounds to the extra collider
 * around the local player, and the postfix puts them back.
 */
using HarmonyLib;
using EvmeRen.Tools;

namespace EvmeRen.Patches;

[HarmonyPatch(typeof(ShipBuildModeManager))]
internal static class ShipBuildModeManagerPatches
{
    [HarmonyPatch(nameof(ShipBuildModeManager.Update))]
    [HarmonyPrefix]
    private static void UpdatePrefix(out ShipBoundsSwap __state)
    {
        if (!ShipBoundsRegistry.HasExtraBounds)
        {
            __state = default;
            return;
        }

        var instance = GameNetworkManager.Instance;
        // Before the network manager or local player exists there is no position to test, so the
        // default state makes the postfix do nothing.
        if (instance == null || instance.localPlayerController == null)
        {
            __state = default;
            return;
        }

        __state = ShipBoundsRegistry.UseExtraBounds(instance.localPlayerController.transform.position, false, true);
    }

    [HarmonyPatch(nameof(ShipBuildModeManager.Update))]
    [HarmonyPostfix]
    private static void UpdatePostfix(ShipBoundsSwap __state)
    {
        ShipBoundsRegistry.RestoreBounds(__state);
    }
}
