using System;
using System.Collections.Generic;
using Dawn;
using UnityEngine;

namespace EvmeRen.Tools;

/// <summary>
/// Finds grabbable items and reads their Dawn keys.
/// </summary>
public static class FindItems
{
    /// <summary>
    /// Reads the typed Dawn item key from a grabbable item.
    /// </summary>
    /// <param name="item">Grabbable item being read.</param>
    /// <returns>The item&apos;s Dawn key, or <see langword="null"/> when the item has no item definition or the item is not registered with Dawn.</returns>
    public static NamespacedKey<DawnItemInfo>? DawnKey(GrabbableObject item)
    {
        if (item == null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        // An item with no properties is logged and counted as having no key, so MatchesDawnKey
        // returns false for it instead of throwing.
        if (item.itemProperties == null)
        {
            Log.Warn("Dawn item key could not be read because the item properties are empty");
            return null;
        }

        DawnItemInfo? info = item.itemProperties.GetDawnInfo();
        return info?.TypedKey;
    }

    /// <summary>
    /// Checks whether a grabbable item has the requested Dawn key.
    /// </summary>
    /// <param name="item">Grabbable item to compare.</param>
    /// <param name="itemKey">Typed Dawn key to match.</param>
    /// <returns><see langword="true"/> when <paramref name="item"/> exactly matches <paramref name="itemKey"/>; otherwise <see langword="false"/>.</returns>
    public static bool MatchesDawnKey(GrabbableObject item, NamespacedKey<DawnItemInfo> itemKey)
    {
        if (item == null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        if (itemKey is null)
        {
            throw new ArgumentNullException(nameof(itemKey));
        }

        NamespacedKey<DawnItemInfo>? dawnKey = DawnKey(item);
        // A null key, meaning an unregistered item, compares as false instead of throwing.
        return dawnKey?.Equals(itemKey) == true;
    }

    /// <summary>
    /// Finds active grabbable items, optionally keeping only certain items.
    /// </summary>
    /// <param name="itemFilter">Optional rule used to decide which items are kept.</param>
    /// <returns>A new list of active grabbable items that passed the filter.</returns>
    public static List<GrabbableObject> Active(Func<GrabbableObject, bool>? itemFilter = null)
    {
        // Inactive objects are left out and the order is unspecified, so callers must not rely on
        // list order.
        GrabbableObject[] items = UnityEngine.Object.FindObjectsByType<GrabbableObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        List<GrabbableObject> result = [];

        for (int index = 0; index < items.Length; index++)
        {
            GrabbableObject item = items[index];
            if (itemFilter is null || itemFilter(item))
            {
                result.Add(item);
            }
        }

        return result;
    }

    /// <summary>
    /// Finds active grabbable items with a Dawn group/key, optionally keeping only certain items.
    /// </summary>
    /// <param name="itemKey">Dawn key used to identify matching grabbable items.</param>
    /// <param name="itemFilter">Optional rule used to decide which matching items are kept.</param>
    /// <returns>A new list of active grabbable items with <paramref name="itemKey"/> that passed the filter.</returns>
    public static List<GrabbableObject> Active(NamespacedKey<DawnItemInfo> itemKey, Func<GrabbableObject, bool>? itemFilter = null)
    {
        if (itemKey is null)
        {
            throw new ArgumentNullException(nameof(itemKey));
        }

        // The key test runs before the caller's filter, so that filter only ever sees items with
        // the matching key.
        return Active(item => MatchesDawnKey(item, itemKey) && (itemFilter is null || itemFilter(item)));
    }

    /// <summary>
    /// Finds the closest active grabbable item inside a radius around a position.
    /// </summary>
    /// <param name="position">World-space center used for distance checks.</param>
    /// <param name="radius">Maximum allowed distance from <paramref name="position"/>.</param>
    /// <param name="itemFilter">Optional rule used to decide which active items are considered.</param>
    /// <returns>The nearest eligible item inside <paramref name="radius"/>, or <see langword="null"/> when none qualify.</returns>
    public static GrabbableObject? ClosestTo(Vector3 position, float radius, Func<GrabbableObject, bool>? itemFilter = null)
    {
        GrabbableObject[] items = UnityEngine.Object.FindObjectsByType<GrabbableObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        return ClosestTo(position, radius, items, itemFilter);
    }

    /// <summary>
    /// Finds the closest active grabbable item with a Dawn group/key inside a radius around a position.
    /// </summary>
    /// <param name="itemKey">Dawn key used to identify matching grabbable items.</param>
    /// <param name="position">World-space center used for distance checks.</param>
    /// <param name="radius">Maximum allowed distance from <paramref name="position"/>.</param>
    /// <param name="itemFilter">Optional rule used to decide which matching items are considered.</param>
    /// <returns>The nearest eligible item with <paramref name="itemKey"/> inside <paramref name="radius"/>, or <see langword="null"/> when none qualify.</returns>
    public static GrabbableObject? ClosestTo(NamespacedKey<DawnItemInfo> itemKey, Vector3 position, float radius, Func<GrabbableObject, bool>? itemFilter = null)
    {
        if (itemKey is null)
        {
            throw new ArgumentNullException(nameof(itemKey));
        }

        GrabbableObject[] items = UnityEngine.Object.FindObjectsByType<GrabbableObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        return ClosestTo(itemKey, position, radius, items, itemFilter);
    }

    /// <summary>
    /// Finds the closest grabbable item in an existing item list inside a radius around a position.
    /// </summary>
    /// <param name="position">World-space center used for distance checks.</param>
    /// <param name="radius">Maximum allowed distance from <paramref name="position"/>.</param>
    /// <param name="items">Candidate items to search.</param>
    /// <param name="itemFilter">Optional rule used to decide which listed items are considered.</param>
    /// <returns>The nearest eligible item inside <paramref name="radius"/>, or <see langword="null"/> when none qualify.</returns>
    public static GrabbableObject? ClosestTo(Vector3 position, float radius, IReadOnlyList<GrabbableObject> items, Func<GrabbableObject, bool>? itemFilter = null)
    {
        if (items is null)
        {
            throw new ArgumentNullException(nameof(items));
        }

        // Squared distances avoid a square root. With radius 3 the limit is 9, and an item at
        // distance 2 (sqr 4) lowers the limit to 4.
        float minDistanceSqr = radius * radius;
        GrabbableObject? result = null;

        for (int index = 0; index < items.Count; index++)
        {
            GrabbableObject? item = items[index];
            // Destroyed Unity objects compare equal to null, so entries destroyed since the list
            // was built are skipped.
            if (item == null)
            {
                continue;
            }

            if (itemFilter is not null && !itemFilter(item))
            {
                continue;
            }

            float distanceSqr = (item.transform.position - position).sqrMagnitude;
            // The test is strict, so an item exactly on the radius is excluded, and on a tie the
            // earlier item in the list is kept.
            if (distanceSqr >= minDistanceSqr)
            {
                continue;
            }

            minDistanceSqr = distanceSqr;
            result = item;
        }

        return result;
    }

    /// <summary>
    /// Finds the closest grabbable item with a Dawn group/key in an existing item list inside a radius around a position.
    /// </summary>
    /// <param name="itemKey">Dawn key used to identify matching grabbable items.</param>
    /// <param name="position">World-space center used for distance checks.</param>
    /// <param name="radius">Maximum allowed distance from <paramref name="position"/>.</param>
    /// <param name="items">Candidate items to search.</param>
    /// <param name="itemFilter">Optional rule used to decide which matching items are considered.</param>
    /// <returns>The nearest eligible item with <paramref name="itemKey"/> inside <paramref name="radius"/>, or <see langword="null"/> when none qualify.</returns>
    public static GrabbableObject? ClosestTo(NamespacedKey<DawnItemInfo> itemKey, Vector3 position, float radius, IReadOnlyList<GrabbableObject> items, Func<GrabbableObject, bool>? itemFilter = null)
    {
        if (itemKey is null)
        {
            throw new ArgumentNullException(nameof(itemKey));
        }

        if (items is null)
        {
            throw new ArgumentNullException(nameof(items));
        }

        return ClosestTo(
            position,
            radius,
            items,
            item => MatchesDawnKey(item, itemKey) && (itemFilter is null || itemFilter(item)));
    }
}
