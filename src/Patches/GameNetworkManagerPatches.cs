/*
 * Hooks two of the game's save routines with Harmony postfixes: once a game save finishes,
 * RoundEvents.GameSaved runs, and once ship items are saved, Dawn save data is collected.
 */
using HarmonyLib;
using EvmeRen.Tools;

namespace EvmeRen.Patches;

[HarmonyPatch(typeof(GameNetworkManager))]
internal static class GameNetworkManagerPatches
{
    [HarmonyPatch(nameof(GameNetworkManager.SaveGame))]
    [HarmonyPostfix]
    private static void SaveGamePostfix()
    {
        RoundEvents.GameSaved();
    }

    [HarmonyPatch(nameof(GameNetworkManager.SaveItemsInShip))]
    [HarmonyPostfix]
    private static void SaveItemsInShipPostfix()
    {
        DawnSaveEvents.Collect();
    }
}
