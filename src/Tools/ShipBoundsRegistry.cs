/*
 * Keeps a set of extra colliders that count as ship space alongside the game's own ship bounds.
 * Callers register colliders with Add and Remove, and destroyed ones are pruned whenever
 * HasExtraBounds is read. Contains tests the remembered vanilla inner bounds, then the live inner
 * bounds, then the extras. UseExtraBounds and RestoreBounds swap StartOfRound's bound colliders to
 * an extra one and back, passing the saved originals in a ShipBoundsSwap.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvmeRen.Tools;

public static class ShipBoundsRegistry
{
    private static readonly HashSet<Collider> extraShipBounds = new();
    private static Collider vanillaInnerBounds;

    internal static bool HasExtraBounds
    {
        get
        {
            // Destroyed Unity objects compare equal to null, so this drops colliders destroyed
            // without Remove being called.
            extraShipBounds.RemoveWhere(collider => collider == null);
            return extraShipBounds.Count > 0;
        }
    }

    public static void Add(Collider collider)
    {
        // Only a newly added collider is handed to Dawn's item saving, so a duplicate Add does
        // nothing.
        if (collider == null || !extraShipBounds.Add(collider))
        {
            return;
        }

        Dawn.Internal.ItemSaveDataHandler.AddColliderForItemSaving(collider);
    }

    public static void Remove(Collider collider)
    {
        if (collider == null)
        {
            return;
        }

        extraShipBounds.Remove(collider);
    }

    public static bool Contains(Vector3 position)
    {
        var instance = StartOfRound.Instance;
        if (vanillaInnerBounds != null && PositionInside(vanillaInnerBounds, position))
        {
            return true;
        }

        Collider innerBounds = null;
        if (instance != null)
        {
            innerBounds = instance.shipInnerRoomBounds;
        }

        // The live inner bounds are tested only when they differ from the remembered vanilla
        // collider, so the same collider is not tested twice.
        if (innerBounds != null && innerBounds != vanillaInnerBounds && PositionInside(innerBounds, position))
        {
            return true;
        }

        return ExtraColliderAt(position) != null;
    }

    internal static void RememberVanillaBounds(Collider collider)
    {
        // Extra colliders are refused, so an extra one swapped into StartOfRound is never
        // remembered as the vanilla bounds.
        if (collider != null && !extraShipBounds.Contains(collider))
        {
            vanillaInnerBounds = collider;
        }
    }

    internal static Collider ExtraColliderAt(Vector3 position)
    {
        if (!HasExtraBounds)
        {
            return null;
        }

        // Returns the first extra collider found to contain the point; HashSet order is not fixed,
        // so overlapping extras may return either.
        foreach (var collider in extraShipBounds)
        {
            if (PositionInside(collider, position))
            {
                return collider;
            }
        }

        return null;
    }

    internal static ShipBoundsSwap UseExtraBounds(Vector3 position, bool useShipBounds, bool useInnerBounds)
    {
        // Both current colliders are saved even if only one is replaced, and Changed is set only
        // once a matching extra collider and StartOfRound exist. For example, with useShipBounds
        // true and useInnerBounds false, only shipBounds is swapped; RestoreBounds then writes
        // both saved colliders back, leaving the inner bounds as they were.
        var swap = new ShipBoundsSwap();
        var collider = ExtraColliderAt(position);
        if (collider == null)
        {
            return swap;
        }

        var instance = StartOfRound.Instance;
        if (instance == null)
        {
            return swap;
        }

        swap.Changed = true;
        swap.ShipBounds = instance.shipBounds;
        swap.InnerBounds = instance.shipInnerRoomBounds;
        if (useShipBounds)
        {
            instance.shipBounds = collider;
        }

        if (useInnerBounds)
        {
            instance.shipInnerRoomBounds = collider;
        }

        return swap;
    }

    internal static void RestoreBounds(ShipBoundsSwap swap)
    {
        if (!swap.Changed)
        {
            return;
        }

        var instance = StartOfRound.Instance;
        if (instance == null)
        {
            return;
        }

        // Null saved colliders are skipped, so a restore never blanks a bound.
        if (swap.ShipBounds != null)
        {
            instance.shipBounds = swap.ShipBounds;
        }

        if (swap.InnerBounds != null)
        {
            instance.shipInnerRoomBounds = swap.InnerBounds;
        }
    }

    internal static void MarkItemsInsideExtras()
    {
        if (!HasExtraBounds)
        {
            return;
        }

        var grabbables = Object.FindObjectsByType<GrabbableObject>(FindObjectsSortMode.None);
        for (var i = 0; i < grabbables.Length; i++)
        {
            // Only ever sets isInShipRoom to true; items outside the extras keep their current
            // flag.
            if (ExtraColliderAt(grabbables[i].transform.position) != null)
            {
                grabbables[i].isInShipRoom = true;
            }
        }
    }

    internal static void Clear()
    {
        extraShipBounds.Clear();
        vanillaInnerBounds = null;
    }

    private static bool PositionInside(Collider collider, Vector3 position)
    {
        // A point inside or on a collider is its own closest point, so equality means inside;
        // disabled or inactive colliders contain nothing.
        return
            collider.enabled
            && collider.gameObject.activeInHierarchy
            && collider.ClosestPoint(position) == position;
    }
}
