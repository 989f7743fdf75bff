using System;
using UnityEngine;

namespace EvmeRen.Tools;

/// <summary>
/// Forwards local-player only trigger callbacks from a collider on a trigger object.
/// This component lives on the trigger object and reacts to the local player collider.
/// </summary>
[DisallowMultipleComponent]
public class LocalPlayerTrigger : MonoBehaviour
{
    /// <summary>
    /// Called once when the local player collider enters this trigger.
    /// </summary>
    public event Action<Collider>? Entered;
    /// <summary>
    /// Called on trigger-stay callbacks while the local player collider remains inside this trigger.
    /// </summary>
    public event Action<Collider>? Stayed;
    /// <summary>
    /// Called when the local player collider exits this trigger and clears inside-state tracking.
    /// </summary>
    public event Action<Collider>? Exited;

    private Collider? playerCollider;
    private bool playerInside;

    /// <summary>
    /// Gets the resolved local-player collider used by this trigger.
    /// </summary>
    public Collider? PlayerCollider
    {
        get
        {
            // The collider is cached and resolved again only once it is null or destroyed.
            if (playerCollider == null)
            {
                playerCollider = LocalPlayerCollider.Current();
            }

            return playerCollider;
        }
    }

    /// <summary>
    /// Gets whether the local player collider is currently considered inside this trigger.
    /// </summary>
    public bool PlayerInside => playerInside;

    /// <summary>
    /// Configures a collider as a trigger and adds this component.
    /// </summary>
    public static LocalPlayerTrigger? Arm(Collider? bounds)
    {
        if (bounds == null)
        {
            return null;
        }

        // Unity sends trigger callbacks only when one of the two colliders has a Rigidbody, so Arm
        // ensures this object has one.
        bounds.isTrigger = true;

        if (!bounds.gameObject.TryGetComponent<Rigidbody>(out Rigidbody body))
        {
            body = bounds.gameObject.AddComponent<Rigidbody>();
        }

        // The body stays non-kinematic but has no gravity and frozen motion, so it gets contacts
        // without moving.
        body.isKinematic = false;
        body.useGravity = false;
        body.constraints = RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation;

        if (!bounds.TryGetComponent<LocalPlayerTrigger>(out LocalPlayerTrigger trigger))
        {
            trigger = bounds.gameObject.AddComponent<LocalPlayerTrigger>();
        }

        return trigger;
    }

    /// <summary>
    /// When disabled the player is marked outside without raising Exited, so re-enabling while the
    /// player is inside raises Entered again.
    /// </summary>
    private void OnDisable()
    {
        playerInside = false;
    }

    private void OnDestroy()
    {
        Entered = null;
        Stayed = null;
        Exited = null;
        playerCollider = null;
        playerInside = false;
    }

    private void OnTriggerEnter(Collider other)
    {
        MarkEntered(other);
    }

    private void OnTriggerStay(Collider other)
    {
        // Stay also runs MarkEntered, so an Enter that came before the local player was resolved
        // is still reported once.
        MarkEntered(other);

        if (Stayed != null && MatchesPlayer(other))
        {
            Stayed(other);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!MatchesPlayer(other))
        {
            return;
        }

        playerInside = false;
        Exited?.Invoke(other);
    }

    private void MarkEntered(Collider other)
    {
        if (playerInside || !MatchesPlayer(other))
        {
            return;
        }

        playerInside = true;
        Entered?.Invoke(other);
    }

    private bool MatchesPlayer(Collider other)
    {
        // The cache is refreshed each time, so a respawned or replaced local player collider is
        // still matched.
        Collider? localPlayer = LocalPlayerCollider.Current();
        if (localPlayer != null && localPlayer != playerCollider)
        {
            playerCollider = localPlayer;
        }

        return other == playerCollider;
    }
}
