// Stand-in for Unity Netcode (an outside library no registry here serves): the NetworkManagers
// started in one process join one in-process network, the host as client 0 and each client with
// the next id, and named messages travel between them.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Netcode;

public class NetworkManager : MonoBehaviour {
    public const ulong ServerClientId = 0;
    private static readonly SortedDictionary<ulong, NetworkManager> network = new();
    private static ulong nextClientId;

    public static NetworkManager Singleton { get; private set; }

    public bool IsServer { get; private set; }

    public bool IsListening { get; private set; }

    public ulong LocalClientId { get; private set; }

    public CustomMessagingManager CustomMessagingManager { get; private set; }

    public NetworkSpawnManager SpawnManager { get; } = new();

    public void SetSingleton() {
        Singleton = this;
    }

    public bool StartHost() {
        if (IsListening || network.ContainsKey(ServerClientId)) {
            return false;
        }

        IsServer = true;
        nextClientId = ServerClientId + 1;
        return Join(ServerClientId);
    }

    /// <summary>
    /// Connects at once to the host started in this process; false when there is none.
    /// </summary>
    public bool StartClient() {
        return !IsListening && network.ContainsKey(ServerClientId) && Join(nextClientId++);
    }

    /// <summary>
    /// A client leaves the network; the host's shutdown disconnects everyone.
    /// </summary>
    public void Shutdown() {
        foreach (NetworkManager peer in IsServer ? network.Values.ToArray() : [this]) {
            network.Remove(peer.LocalClientId);
            peer.IsListening = false;
            peer.IsServer = false;
        }
    }

    internal static NetworkManager Peer(ulong clientId) => network.GetValueOrDefault(clientId);

    internal static NetworkManager[] Peers() => network.Values.ToArray();

    private bool Join(ulong clientId) {
        LocalClientId = clientId;
        IsListening = true;
        CustomMessagingManager ??= new CustomMessagingManager(this);
        network[clientId] = this;
        return true;
    }
}

public class NetworkSpawnManager {
    public Dictionary<ulong, NetworkObject> SpawnedObjects { get; } = new();
}

public class NetworkBehaviour : MonoBehaviour {
}

/// <summary>
/// Its id is given when it wakes, so a reference to it can be made and sent before it spawns.
/// </summary>
public sealed class NetworkObject : MonoBehaviour {
    private static ulong lastId;

    public ulong NetworkObjectId { get; private set; }

    public void Spawn() {
        NetworkManager.Singleton.SpawnManager.SpawnedObjects[NetworkObjectId] = this;
    }

    private void Awake() {
        NetworkObjectId = ++lastId;
    }
}

public struct NetworkObjectReference {
    public NetworkObjectReference(NetworkObject networkObject) {
        NetworkObjectId = networkObject.NetworkObjectId;
    }

    public ulong NetworkObjectId { get; }

    public bool TryGet(out NetworkObject networkObject, NetworkManager networkManager = null) {
        networkObject = null;
        networkManager ??= NetworkManager.Singleton;
        return networkManager != null && networkManager.SpawnManager.SpawnedObjects.TryGetValue(NetworkObjectId, out networkObject);
    }

    public static implicit operator NetworkObjectReference(NetworkObject networkObject) => new(networkObject);
}
