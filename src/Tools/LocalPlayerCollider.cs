using UnityEngine;

namespace EvmeRen.Tools;

/// <summary>
/// Finds the current local player's collider.
/// </summary>
public static class LocalPlayerCollider
{
    /// <summary>
    /// Returns the current local player's collider, or null when no local player is available.
    /// </summary>
    public static Collider? Current()
    {
        GameNetworkManager? gameNetworkManager = GameNetworkManager.Instance;
        if (gameNetworkManager == null)
        {
            return null;
        }

        GameNetcodeStuff.PlayerControllerB? localPlayer = gameNetworkManager.localPlayerController;
        // Unity's null check also covers a destroyed player controller.
        return localPlayer == null ? null : localPlayer.playerCollider;
    }

    /// <summary>
    /// Returns whether the provided collider belongs to the current local player.
    /// </summary>
    public static bool Matches(Collider? other)
    {
        // A null argument never matches, even when no local player exists and Current also returns
        // null.
        return other != null && other == Current();
    }
}
