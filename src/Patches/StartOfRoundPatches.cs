/*
 * Hooks StartOfRound with Harmony and forwards its lifecycle methods to RoundEvents in postfixes,
 * with setup and teardown of SollaLia and ShipBoundsRegistry around them. Start initializes
 * SollaLia and records the vanilla inner-room bounds before the round-start event fires, while
 * local disconnect and destroy both clear the registry and shut SollaLia down after their events.
 * When the registry holds extra bounds, the LateUpdate prefix swaps them in around the local
 * player's position and hands the swap through Harmony's __state to the postfix, which restores
 * it. The same extras can suppress the vanilla out-of-bounds teleport and get items marked before
 * scrap is totalled.
 */
using HarmonyLib;
using EvmeRen.Tools;
using UnityEngine;

namespace EvmeRen.Patches;

[HarmonyPatch(typeof(StartOfRound))]
internal static class StartOfRoundPatches {
  [HarmonyPatch("Start")]
  [HarmonyPostfix]
  static void StartPostfix(StartOfRound __instance) {
    SollaLia.Init();
    ShipBoundsRegistry.RememberVanillaBounds(__instance.shipInnerRoomBounds);
    RoundEvents.RoundStart(__instance);
  }

  [HarmonyPatch("EndOfGameClientRpc")]
  [HarmonyPostfix]
  static void EndOfGameClientRpcPostfix(StartOfRound __instance) {
    RoundEvents.RoundEnd(__instance);
  }

  [HarmonyPatch("ShipHasLeft")]
  [HarmonyPostfix]
  static void ShipHasLeftPostfix(StartOfRound __instance) {
    RoundEvents.ShipLeft(__instance);
  }

  [HarmonyPatch("SetShipReadyToLand")]
  [HarmonyPostfix]
  static void SetShipReadyToLandPostfix(StartOfRound __instance) {
    RoundEvents.ShipReadyToLand(__instance);
  }

  [HarmonyPatch("LoadShipGrabbableItems")]
  [HarmonyPostfix]
  static void LoadShipGrabbableItemsPostfix(StartOfRound __instance) {
    RoundEvents.ShipItemsLoaded(__instance);
  }

  [HarmonyPatch("SyncShipUnlockablesClientRpc")]
  [HarmonyPostfix]
  static void SyncShipUnlockablesClientRpcPostfix(StartOfRound __instance) {
    RoundEvents.ShipUnlockablesSynced(__instance);
  }

  [HarmonyPatch("ResetPlayersLoadedValueClientRpc")]
  [HarmonyPostfix]
  static void ResetPlayersLoadedValueClientRpcPostfix(StartOfRound __instance) {
    RoundEvents.PlayersLoadedReset(__instance);
  }

  [HarmonyPatch("OnLocalDisconnect")]
  [HarmonyPostfix]
  static void OnLocalDisconnectPostfix(StartOfRound __instance) {
    RoundEvents.Disconnect(__instance);
    ShipBoundsRegistry.Clear();
    SollaLia.Shutdown();
  }

  [HarmonyPatch("OnDestroy")]
  [HarmonyPostfix]
  static void OnDestroyPostfix(StartOfRound __instance) {
    RoundEvents.Destroy(__instance);
    ShipBoundsRegistry.Clear();
    SollaLia.Shutdown();
  }

  [HarmonyPatch("LateUpdate")]
  [HarmonyPrefix]
  static void LateUpdatePrefix(out ShipBoundsSwap __state) {
    if (!ShipBoundsRegistry.HasExtraBounds) {
      __state = default;
      return;
    }

    GameNetworkManager gameNetworkManager = GameNetworkManager.Instance;
    if (gameNetworkManager == null || gameNetworkManager.localPlayerController == null) {
      __state = default;
      return;
    }

    Vector3 localPos = gameNetworkManager.localPlayerController.transform.position;
    // The test point sits 0.25 units above the player's transform, so a player at y 1.0 is checked
    // at y 1.25.
    __state = ShipBoundsRegistry.UseExtraBounds(localPos + (Vector3.up * 0.25f), true, true);
  }

  [HarmonyPatch("LateUpdate")]
  [HarmonyPostfix]
  static void LateUpdatePostfix(ShipBoundsSwap __state) {
    ShipBoundsRegistry.RestoreBounds(__state);
  }

  [HarmonyPatch("TeleportPlayerInShipIfOutOfRoomBounds")]
  [HarmonyPrefix]
  static bool TeleportPlayerInShipIfOutOfRoomBoundsPrefix() {
    if (!ShipBoundsRegistry.HasExtraBounds) {
      return true;
    }

    GameNetworkManager gameNetworkManager = GameNetworkManager.Instance;
    if (gameNetworkManager == null || gameNetworkManager.localPlayerController == null) {
      return true;
    }

    return ShipBoundsRegistry.ExtraColliderAt(gameNetworkManager.localPlayerController.transform.position) == null;
  }

  [HarmonyPatch("GetValueOfAllScrap")]
  [HarmonyPrefix]
  static void GetValueOfAllScrapPrefix() {
    if (!ShipBoundsRegistry.HasExtraBounds) {
      return;
    }

    ShipBoundsRegistry.MarkItemsInsideExtras();
  }
}
