/*
 * Reads and writes entries in the current Dawn save contract, either directly under a key or
 * inside a child container grouped under a parent key. Reads need only a contract. Every write or
 * removal also requires this peer to be the network server and returns false otherwise, and each
 * change is made inside one edit context of the contract.
 */
using System;
using Dawn;
using Newtonsoft.Json.Linq;
using Unity.Netcode;

namespace EvmeRen.Tools;

public static class DawnSaveData {
    // Raw
    public static bool ReadText(NamespacedKey key, out string? raw) {
        if (key == null) {
            throw new ArgumentNullException(nameof(key));
        }

        // When no contract exists, raw stays empty rather than null and the result is false.
        raw = string.Empty;
        PersistentDataContainer? container = DawnLib.GetCurrentContract();
        return container != null && container.TryGet(key, out raw);
    }

    public static bool SaveText(NamespacedKey key, string raw) {
        // Delegates to Save<string>, so the same server check applies and a null raw throws.
        return Save(key, raw);
    }

    // Typed
    public static bool Read<T>(NamespacedKey key, out T? value) {
        if (key == null) {
            throw new ArgumentNullException(nameof(key));
        }

        value = default;
        PersistentDataContainer? container = DawnLib.GetCurrentContract();
        return container != null && container.TryGet(key, out value);
    }

    public static bool Save<T>(NamespacedKey key, T value) {
        if (key == null) {
            throw new ArgumentNullException(nameof(key));
        }
        // For value types this check never fires, so only null references are rejected.
        if (value == null) {
            throw new ArgumentNullException(nameof(value));
        }

        if (!CanSave()) {
            return false;
        }

        PersistentDataContainer? container = DawnLib.GetCurrentContract();
        if (container == null) {
            return false;
        }

        // The edit context is disposed when the block ends, even if Set throws.
        using (container.CreateEditContext()) {
            container.Set(key, value);
        }

        return true;
    }

    // JSON
    public static bool ReadJson(NamespacedKey parentKey, NamespacedKey childKey, out JObject? value) {
        if (parentKey == null) {
            throw new ArgumentNullException(nameof(parentKey));
        }
        if (childKey == null) {
            throw new ArgumentNullException(nameof(childKey));
        }

        // Starts as an empty object, which is what the caller gets back when no contract exists.
        value = new JObject();
        PersistentDataContainer? container = DawnLib.GetCurrentContract();

        // Short-circuits, so a missing contract or parent group fails before the child key is
        // looked up.
        return container != null &&
               container.TryGet(parentKey, out ChildPersistentDataContainer childContainer) &&
               childContainer.TryGet(childKey, out value);
    }

    public static bool SaveJson(NamespacedKey parentKey, NamespacedKey childKey, JObject value) {
        return Save(parentKey, childKey, value);
    }

    // Child
    public static bool Read<T>(NamespacedKey parentKey, NamespacedKey childKey, out T? value) {
        if (parentKey == null) {
            throw new ArgumentNullException(nameof(parentKey));
        }
        if (childKey == null) {
            throw new ArgumentNullException(nameof(childKey));
        }

        value = default;
        PersistentDataContainer? container = DawnLib.GetCurrentContract();

        return container != null &&
               container.TryGet(parentKey, out ChildPersistentDataContainer childContainer) &&
               childContainer.TryGet(childKey, out value);
    }

    public static bool Save<T>(NamespacedKey parentKey, NamespacedKey childKey, T value) {
        if (parentKey == null) {
            throw new ArgumentNullException(nameof(parentKey));
        }
        if (childKey == null) {
            throw new ArgumentNullException(nameof(childKey));
        }
        if (value == null) {
            throw new ArgumentNullException(nameof(value));
        }

        if (!CanSave()) {
            return false;
        }

        PersistentDataContainer? container = DawnLib.GetCurrentContract();
        if (container == null) {
            return false;
        }

        using (container.CreateEditContext()) {
            // A missing group is created and stored under parentKey within the same edit context,
            // so the first child save also creates its group.
            if (!container.TryGet(parentKey, out ChildPersistentDataContainer childContainer)) {
                childContainer = new ChildPersistentDataContainer(container);
                container.Set(parentKey, childContainer);
            }

            childContainer.Set(childKey, value);
        }

        return true;
    }

    public static bool Remove(NamespacedKey key) {
        if (key == null) {
            throw new ArgumentNullException(nameof(key));
        }

        if (!CanSave()) {
            return false;
        }

        PersistentDataContainer? container = DawnLib.GetCurrentContract();
        if (container == null) {
            return false;
        }

        using (container.CreateEditContext()) {
            // The result is true whether or not the key was present.
            container.Remove(key);
        }

        return true;
    }

    public static bool Remove(NamespacedKey parentKey, NamespacedKey childKey, bool removeGroupWhenEmpty = false) {
        if (parentKey == null) {
            throw new ArgumentNullException(nameof(parentKey));
        }
        if (childKey == null) {
            throw new ArgumentNullException(nameof(childKey));
        }

        if (!CanSave()) {
            return false;
        }

        PersistentDataContainer? container = DawnLib.GetCurrentContract();
        if (container == null) {
            return false;
        }
        
        using (container.CreateEditContext()) {
            if (!container.TryGet(parentKey, out ChildPersistentDataContainer childContainer)) {
                // Returning here still disposes the edit context; a missing group reports false
                // rather than treating the child as already gone.
                return false;
            }

            childContainer.Remove(childKey);

            // With the flag set, removing the last child also drops the parent entry, e.g. a group
            // with one child becomes no group at all.
            if (removeGroupWhenEmpty && childContainer.Count == 0) {
                container.Remove(parentKey);
            }
        }

        return true;
    }

    private static bool CanSave() {
        // False when no NetworkManager exists or this peer is not the server; a host counts as the
        // server.
        NetworkManager? networkManager = NetworkManager.Singleton;
        return networkManager != null && networkManager.IsServer;
    }
}
