/*
 * Temporarily points the game's ship bound colliders at an extra registered collider while
 * selected game methods run, so positions inside those extra areas are checked as if inside the
 * ship. Each prefix picks the position that method will test and asks ShipBoundsRegistry to swap
 * StartOfRound's shipBounds, shipInnerRoomBounds or both to the extra collider holding it. The
 * returned ShipBoundsSwap goes to Harmony as __state, and the shared postfix receives that same
 * value and puts the saved colliders back. Because of this pairing, every prefix assigns __state
 * on every path, even when nothing is swapped.
 */
using GameNetcodeStuff;
using HarmonyLib;
using EvmeRen.Tools;
using UnityEngine;

namespace EvmeRen.Patches;

internal static class ShipBoundPatches
{
    [HarmonyPatch(typeof(AudioReverbTrigger), nameof(AudioReverbTrigger.ChangeAudioReverbForPlayer))]
    [HarmonyPrefix]
    private static void ChangeAudioReverbForPlayerPrefix(PlayerControllerB pScript, out ShipBoundsSwap __state)
    {
        if (!ShipBoundsRegistry.HasExtraBounds)
        {
            // A default ShipBoundsSwap has Changed false, so the shared postfix leaves the bounds
            // alone; the same early exit repeats in each prefix below.
            __state = default;
            return;
        }

        __state = ShipBoundsRegistry.UseExtraBounds(pScript.transform.position, true, true);
    }

    [HarmonyPatch(typeof(BeltBagItem), nameof(BeltBagItem.RemoveObjectFromBag))]
    [HarmonyPatch(typeof(SoccerBallProp), nameof(SoccerBallProp.BeginKickBall))]
    [HarmonyPrefix]
    private static void ItemPositionPrefix(GrabbableObject __instance, out ShipBoundsSwap __state)
    {
        if (!ShipBoundsRegistry.HasExtraBounds)
        {
            __state = default;
            return;
        }

        __state = ShipBoundsRegistry.UseExtraBounds(__instance.transform.position, true, true);
    }

    [HarmonyPatch(typeof(DeadBodyInfo), nameof(DeadBodyInfo.LateUpdate))]
    [HarmonyPrefix]
    private static void DeadBodyInfoLateUpdatePrefix(DeadBodyInfo __instance, out ShipBoundsSwap __state)
    {
        if (!ShipBoundsRegistry.HasExtraBounds)
        {
            __state = default;
            return;
        }

        __state = ShipBoundsRegistry.UseExtraBounds(__instance.transform.position, true, false);
    }

    [HarmonyPatch(typeof(GrabbableObject), nameof(GrabbableObject.DiscardItem))]
    [HarmonyPrefix]
    private static void DiscardItemPrefix(GrabbableObject __instance, out ShipBoundsSwap __state)
    {
        if (!ShipBoundsRegistry.HasExtraBounds)
        {
            __state = default;
            return;
        }

        __state = ShipBoundsRegistry.UseExtraBounds(__instance.transform.position, false, true);
    }

    [HarmonyPatch(typeof(StormyWeather), nameof(StormyWeather.PlayThunderEffects))]
    [HarmonyPrefix]
    private static void PlayThunderEffectsPrefix(Vector3 strikePosition, out ShipBoundsSwap __state)
    {
        if (!ShipBoundsRegistry.HasExtraBounds)
        {
            __state = default;
            return;
        }

        __state = ShipBoundsRegistry.UseExtraBounds(strikePosition, true, false);
    }

    [HarmonyPatch(typeof(BaboonBirdAI), nameof(BaboonBirdAI.DropHeldItemAndSync))]
    [HarmonyPrefix]
    private static void DropHeldItemAndSyncPrefix(BaboonBirdAI __instance, out ShipBoundsSwap __state)
    {
        if (!ShipBoundsRegistry.HasExtraBounds)
        {
            __state = default;
            return;
        }

        // Tests where the held scrap would land rather than where the baboon stands; with no
        // scrap, nothing is swapped.
        var heldScrap = __instance.heldScrap;
        __state = heldScrap == null
            ? default
            : ShipBoundsRegistry.UseExtraBounds(heldScrap.GetItemFloorPosition(), true, false);
    }

    [HarmonyPatch(typeof(GiantKiwiAI), nameof(GiantKiwiAI.DropEgg))]
    [HarmonyPrefix]
    private static void DropEggPrefix(GiantKiwiAI __instance, bool dropInNest, out ShipBoundsSwap __state)
    {
        // Dropping the egg into the nest skips the swap; other drops test the floor point below
        // the egg.
        if (!ShipBoundsRegistry.HasExtraBounds || dropInNest)
        {
            __state = default;
            return;
        }

        var egg = __instance.takeEggBackToNest;
        __state = egg == null
            ? default
            : ShipBoundsRegistry.UseExtraBounds(egg.GetItemFloorPosition(), true, false);
    }

    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.DiscardHeldObject))]
    [HarmonyPrefix]
    private static void DiscardHeldObjectPrefix(PlayerControllerB __instance, bool placeObject, out ShipBoundsSwap __state)
    {
        // Placing an object skips the swap; only plain drops test the floor point below the held
        // object.
        if (!ShipBoundsRegistry.HasExtraBounds || placeObject)
        {
            __state = default;
            return;
        }

        var heldObject = __instance.currentlyHeldObjectServer;
        __state = heldObject == null
            ? default
            : ShipBoundsRegistry.UseExtraBounds(heldObject.GetItemFloorPosition(), true, false);
    }

    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.DropHeldItem))]
    [HarmonyPrefix]
    private static void DropHeldItemPrefix(
        GrabbableObject dropItem,
        Vector3 syncedHeldObjectPosition,
        out ShipBoundsSwap __state)
    {
        if (!ShipBoundsRegistry.HasExtraBounds)
        {
            __state = default;
            return;
        }

        // A zero vector is taken to mean no synced position, so the item's current position is
        // used. The floor search then starts 0.15 units higher, e.g. a synced (2, 1, 4) begins at
        // (2, 1.15, 4).
        var position = syncedHeldObjectPosition == default
            ? dropItem.transform.position
            : syncedHeldObjectPosition;
        var floorPosition = dropItem.GetItemFloorPosition(position + Vector3.up * 0.15f);
        __state = ShipBoundsRegistry.UseExtraBounds(floorPosition, true, false);
    }

    [HarmonyPatch(typeof(FlowerSnakeEnemy), nameof(FlowerSnakeEnemy.StopClingingOnLocalClient))]
    [HarmonyPrefix]
    private static void StopClingingOnLocalClientPrefix(FlowerSnakeEnemy __instance, out ShipBoundsSwap __state)
    {
        if (!ShipBoundsRegistry.HasExtraBounds)
        {
            __state = default;
            return;
        }

        var player = __instance.clingingToPlayer;
        // Uses the clinging player's position when there is one, else the snake's, and swaps only
        // the inner room bounds.
        var position = player == null ? __instance.transform.position : player.transform.position;
        __state = ShipBoundsRegistry.UseExtraBounds(position, false, true);
    }

    [HarmonyPatch(typeof(AudioReverbTrigger), nameof(AudioReverbTrigger.ChangeAudioReverbForPlayer))]
    [HarmonyPatch(typeof(BeltBagItem), nameof(BeltBagItem.RemoveObjectFromBag))]
    [HarmonyPatch(typeof(BaboonBirdAI), nameof(BaboonBirdAI.DropHeldItemAndSync))]
    [HarmonyPatch(typeof(DeadBodyInfo), nameof(DeadBodyInfo.LateUpdate))]
    [HarmonyPatch(typeof(FlowerSnakeEnemy), nameof(FlowerSnakeEnemy.StopClingingOnLocalClient))]
    [HarmonyPatch(typeof(GiantKiwiAI), nameof(GiantKiwiAI.DropEgg))]
    [HarmonyPatch(typeof(GrabbableObject), nameof(GrabbableObject.DiscardItem))]
    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.DiscardHeldObject))]
    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.DropHeldItem))]
    [HarmonyPatch(typeof(SoccerBallProp), nameof(SoccerBallProp.BeginKickBall))]
    [HarmonyPatch(typeof(StormyWeather), nameof(StormyWeather.PlayThunderEffects))]
    [HarmonyPostfix]
    private static void RestoreBoundsPostfix(ShipBoundsSwap __state)
    {
        ShipBoundsRegistry.RestoreBounds(__state);
    }

    [HarmonyPatch(typeof(ElevatorAnimationEvents), nameof(ElevatorAnimationEvents.SetBodiesKinematic))]
    [HarmonyPrefix]
    private static void SetBodiesKinematicPrefix()
    {
        if (!ShipBoundsRegistry.HasExtraBounds)
        {
            return;
        }

        // Scans every dead body in the scene and marks as in the ship any whose body part at index
        // 5 lies in an extra collider. Bodies outside the extras are left as they were rather than
        // set false.
        var bodies = Object.FindObjectsByType<DeadBodyInfo>(FindObjectsSortMode.None);
        for (var i = 0; i < bodies.Length; i++)
        {
            if (ShipBoundsRegistry.ExtraColliderAt(bodies[i].bodyParts[5].position) != null)
            {
                bodies[i].isInShip = true;
            }
        }
    }
}
