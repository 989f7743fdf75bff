// Stand-in for the game's round and network managers (a host program, not rebuilt): the patched
// methods exist with the names the patches bind; where the game's method is a bounds check, it
// does that check against the fields as they are at call time, and the others do nothing.
using System.Linq;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class StartOfRound : NetworkBehaviour {
    public Collider shipBounds;
    public Collider shipInnerRoomBounds;
    public Vector3 shipSpawnPosition;
    public UnlockablesList unlockablesList;
    public RuntimeAnimatorController localClientAnimatorController;
    public RuntimeAnimatorController otherClientsAnimatorController;

    public static StartOfRound Instance { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() {
    }

    /// <summary>
    /// The local player counts as in the ship room while inside the inner room bounds.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LateUpdate() {
        PlayerControllerB player = LocalPlayer();
        if (player != null) {
            player.isInHangarShipRoom = InShipRoom(player.transform.position);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EndOfGameClientRpc() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShipHasLeft() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetShipReadyToLand() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadShipGrabbableItems() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SyncShipUnlockablesClientRpc() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetPlayersLoadedValueClientRpc() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnLocalDisconnect() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDestroy() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TeleportPlayerInShipIfOutOfRoomBounds() {
        PlayerControllerB player = LocalPlayer();
        if (player != null && !InShipRoom(player.transform.position)) {
            player.transform.position = shipSpawnPosition;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetValueOfAllScrap() {
        return FindObjectsByType<GrabbableObject>(FindObjectsSortMode.None).Where(item => item.isInShipRoom).Sum(item => item.scrapValue);
    }

    internal bool InShipRoom(Vector3 position) {
        return shipInnerRoomBounds != null && shipInnerRoomBounds.ClosestPoint(position) == position;
    }

    private static PlayerControllerB LocalPlayer() {
        return GameNetworkManager.Instance == null ? null : GameNetworkManager.Instance.localPlayerController;
    }

    private void Awake() {
        Instance = this;
    }
}

public class GameNetworkManager : MonoBehaviour {
    public PlayerControllerB localPlayerController;

    public static GameNetworkManager Instance { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveGame() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveItemsInShip() {
    }

    private void Awake() {
        Instance = this;
    }
}
