/*
 * Instantiates prefabs locally, optionally under a parent, returning null or false for a null
 * prefab instead of throwing. The grabbable path checks the new instance for both a
 * GrabbableObject and a NetworkObject, destroys it if either is missing, and hands both components
 * to the caller. Nothing here spawns the instance on the network.
 */
using Unity.Netcode;
using UnityEngine;

namespace EvmeRen.Tools;

public static class PrefabSpawns
{
    public static bool Grabbable(
        Item item,
        Vector3 position,
        Quaternion rotation,
        out GrabbableObject grabbable,
        out NetworkObject networkObject,
        Transform parent = null)
    {
        // Both outs are cleared first, so every false result leaves them null.
        grabbable = null;
        networkObject = null;
        GameObject prefab = null;
        if (item != null)
        {
            // Resolves the item's spawnPrefab and defers to the prefab overload; a null item or
            // prefab returns false.
            prefab = item.spawnPrefab;
        }

        return prefab != null && Grabbable(prefab, position, rotation, out grabbable, out networkObject, parent);
    }

    public static bool Grabbable(
        GameObject prefab,
        Vector3 position,
        Quaternion rotation,
        out GrabbableObject grabbable,
        out NetworkObject networkObject,
        Transform parent = null)
    {
        grabbable = null;
        networkObject = null;
        if (prefab == null)
        {
            return false;
        }

        var spawn = Object.Instantiate(prefab, position, rotation, parent);
        if (!spawn.TryGetComponent<GrabbableObject>(out var spawnedGrabbable)
            || !spawn.TryGetComponent<NetworkObject>(out var spawnedNetworkObject))
        {
            // Unity destroys the failed instance at the end of the frame, and it is never returned
            // to the caller.
            Object.Destroy(spawn);
            return false;
        }

        grabbable = spawnedGrabbable;
        networkObject = spawnedNetworkObject;
        return true;
    }

    public static T Component<T>(T prefab, Vector3 position, Quaternion rotation, Transform parent = null)
        where T : Component
    {
        // Instantiating a component clones its whole GameObject and returns the matching component
        // on the copy.
        return prefab == null ? null : Object.Instantiate(prefab, position, rotation, parent);
    }

    public static GameObject GameObject(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent = null)
    {
        return prefab == null ? null : Object.Instantiate(prefab, position, rotation, parent);
    }
}
