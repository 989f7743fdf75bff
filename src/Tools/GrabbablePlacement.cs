using UnityEngine;

namespace EvmeRen.Tools;

/// <summary>
/// Puts grabbable objects in visible game-like states.
/// </summary>
public static class GrabbablePlacement
{
    /// <summary>
    /// Moves and reparents a grabbable object so clients see it as placed instead of still held.
    /// </summary>
    public static bool Place(GrabbableObject item, Transform rootParent, Vector3 worldPosition, Quaternion worldRotation)
    {
        if (item == null)
        {
            return false;
        }

        // parentObject is cleared first so the item stops following whatever held it before being
        // placed.
        item.parentObject = null;

        if (item.transform.parent != rootParent)
        {
            item.transform.SetParent(rootParent, true);
        }

        // A zero originalScale is treated as unset, so the current scale is kept.
        if (item.originalScale != Vector3.zero)
        {
            item.transform.localScale = item.originalScale;
        }

        item.transform.SetPositionAndRotation(worldPosition, worldRotation);

        // Resting spot in parent space when a parent is set.
        Vector3 localPosition = rootParent != null ? item.transform.localPosition : worldPosition;
        item.targetFloorPosition = localPosition;
        // The start point sits just above the floor target, and with fallTime 1 and both landed
        // flags set the fall is treated as already over.
        item.startFallingPosition = localPosition + Vector3.up * 0.0001f;
        item.fallTime = 1f;
        item.hasHitGround = true;
        item.reachedFloorTarget = true;
        return true;
    }

    /// <summary>
    /// Starts the normal GrabbableObject fall animation from a known world point.
    /// </summary>
    public static bool DropFrom(GrabbableObject item, Vector3 startPosition, Vector3 floorPosition)
    {
        if (item == null)
        {
            return false;
        }

        // Fall positions are in parent-local space, so world points are converted when the item
        // has a parent.
        Transform parent = item.transform.parent;
        if (parent != null)
        {
            item.startFallingPosition = parent.InverseTransformPoint(startPosition);
            item.targetFloorPosition = parent.InverseTransformPoint(floorPosition);
        }
        else
        {
            item.startFallingPosition = startPosition;
            item.targetFloorPosition = floorPosition;
        }

        // GrabbableObject's Update path animates the visual when this timer runs.
        item.fallTime = 0f;
        item.hasHitGround = false;
        item.reachedFloorTarget = false;
        return true;
    }
}
