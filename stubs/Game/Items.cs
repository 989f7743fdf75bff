// Stand-in for the game's items, players and unlockables (a host program, not rebuilt): the
// fields EvmeRen reads and writes, and the patched methods, doing nothing but the one bounds
// check that DiscardItem makes.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class Item : ScriptableObject {
    public GameObject spawnPrefab;
}

[Serializable]
public class UnlockableItem {
    public bool hasBeenUnlockedByPlayer;
}

public class UnlockablesList : ScriptableObject {
    public List<UnlockableItem> unlockables = new();
}

public class GrabbableObject : NetworkBehaviour {
    public Item itemProperties;
    public PlayerControllerB playerHeldBy;
    public Transform parentObject;
    public Vector3 originalScale;
    public Vector3 targetFloorPosition;
    public Vector3 startFallingPosition;
    public float fallTime;
    public bool hasHitGround;
    public bool reachedFloorTarget;
    public bool isInShipRoom;
    public int scrapValue;

    /// <summary>
    /// The stand-in has no floor to search for, so the point itself is the floor.
    /// </summary>
    public Vector3 GetItemFloorPosition(Vector3 startPosition = default) {
        return startPosition == default ? transform.position : startPosition;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DiscardItem() {
        isInShipRoom = StartOfRound.Instance.InShipRoom(transform.position);
    }
}

public class BeltBagItem : GrabbableObject {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveObjectFromBag() {
    }
}

public class SoccerBallProp : GrabbableObject {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BeginKickBall() {
    }
}

public class DeadBodyInfo : MonoBehaviour {
    public Rigidbody[] bodyParts;
    public bool isInShip;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LateUpdate() {
    }
}

public class ElevatorAnimationEvents : MonoBehaviour {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetBodiesKinematic() {
    }
}

public class ShipBuildModeManager : NetworkBehaviour {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update() {
    }
}

public class AudioReverbTrigger : NetworkBehaviour {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ChangeAudioReverbForPlayer(PlayerControllerB pScript) {
    }
}

public class StormyWeather : MonoBehaviour {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlayThunderEffects(Vector3 strikePosition) {
    }
}

public class BaboonBirdAI : NetworkBehaviour {
    public GrabbableObject heldScrap;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropHeldItemAndSync() {
    }
}

public class GiantKiwiAI : NetworkBehaviour {
    public GrabbableObject takeEggBackToNest;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropEgg(bool dropInNest) {
    }
}

public class FlowerSnakeEnemy : NetworkBehaviour {
    public PlayerControllerB clingingToPlayer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StopClingingOnLocalClient() {
    }
}

namespace GameNetcodeStuff {
    public class PlayerControllerB : NetworkBehaviour {
        public Collider playerCollider;
        public Animator playerBodyAnimator;
        public StartOfRound playersManager;
        public GrabbableObject currentlyHeldObjectServer;
        public bool isInHangarShipRoom;

        /// <summary>
        /// This stub's body is empty, unlike the game, where the held object leaves the player's
        /// hands.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DiscardHeldObject(bool placeObject = false) {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DropHeldItem(GrabbableObject dropItem, Vector3 syncedHeldObjectPosition = default) {
        }
    }
}
