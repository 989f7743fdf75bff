using System;
using System.Collections;
using Unity.Netcode;
using UnityEngine;

namespace EvmeRen.Tools;

public static class NetworkRefs
{
    /// <summary>
    /// Runs a callback after a networked object is available locally.
    /// If frames is positive, waits that many extra frames before calling.
    /// </summary>
    public static Coroutine? WhenReady(MonoBehaviour owner, ulong networkObjectId, Action<NetworkObject> action, float seconds = 8f, int frames = 0)
    {
        if (owner == null || action == null)
        {
            return null;
        }

        // The coroutine is tied to owner, so destroying or disabling the owner stops the wait and
        // the callback never runs.
        return owner.StartCoroutine(Wait(networkObjectId, action, seconds, frames));
    }

    /// <summary>
    /// Runs a callback after a networked component is available locally.
    /// If frames is positive, waits that many extra frames before calling.
    /// </summary>
    public static Coroutine? WhenReady<T>(MonoBehaviour owner, ulong networkObjectId, Action<T> action, float seconds = 8f, int frames = 0) where T : Component
    {
        if (owner == null || action == null)
        {
            return null;
        }

        return owner.StartCoroutine(Wait(networkObjectId, networkObject =>
        {
            // When the object has no T component the action is silently skipped.
            if (networkObject.TryGetComponent<T>(out T target))
            {
                action(target);
            }
        }, seconds, frames));
    }

    /// <summary>
    /// Runs a callback after a networked object reference resolves locally.
    /// If frames is positive, waits that many extra frames before calling.
    /// </summary>
    public static Coroutine? WhenReady(MonoBehaviour owner, NetworkObjectReference reference, Action<NetworkObject> action, float seconds = 8f, int frames = 0)
    {
        if (owner == null || action == null)
        {
            return null;
        }

        return owner.StartCoroutine(Wait(reference, action, seconds, frames));
    }

    /// <summary>
    /// Runs a callback after a networked object reference resolves to a component.
    /// If frames is positive, waits that many extra frames before calling.
    /// </summary>
    public static Coroutine? WhenReady<T>(MonoBehaviour owner, NetworkObjectReference reference, Action<T> action, float seconds = 8f, int frames = 0) where T : Component
    {
        if (owner == null || action == null)
        {
            return null;
        }

        return owner.StartCoroutine(Wait(reference, networkObject =>
        {
            if (networkObject.TryGetComponent<T>(out T target))
            {
                action(target);
            }
        }, seconds, frames));
    }

    private static IEnumerator Wait(NetworkObjectReference reference, Action<NetworkObject> action, float seconds, int frames)
    {
        NetworkObject? networkObject = null;
        float startedAt = Time.realtimeSinceStartup;

        // Real time is used, so the timeout still runs while timeScale is zero. After the timeout
        // the action never runs.
        while (Time.realtimeSinceStartup - startedAt < seconds && !reference.TryGet(out networkObject))
        {
            yield return null;
        }

        if (networkObject == null)
        {
            yield break;
        }

        // The extra frames let other spawn-time setup finish before the callback. The object is
        // not checked again after this wait.
        for (int i = 0; i < frames; i++)
        {
            yield return null;
        }

        action(networkObject);
    }

    private static IEnumerator Wait(ulong networkObjectId, Action<NetworkObject> action, float seconds, int frames)
    {
        NetworkObject? networkObject = null;
        float startedAt = Time.realtimeSinceStartup;

        while (Time.realtimeSinceStartup - startedAt < seconds)
        {
            NetworkManager? manager = NetworkManager.Singleton;
            // The singleton is read again each frame, since the manager may appear or change while
            // waiting.
            if (manager != null && manager.SpawnManager.SpawnedObjects.TryGetValue(networkObjectId, out networkObject))
            {
                break;
            }

            yield return null;
        }

        if (networkObject == null)
        {
            yield break;
        }

        for (int i = 0; i < frames; i++)
        {
            yield return null;
        }

        action(networkObject);
    }
}
