/*
 * Starts and stops coroutines on a caller-supplied MonoBehaviour, tracking each running job
 * through a Coroutine slot that the caller owns and passes by ref. Start, Stop and Restart treat a
 * non-null slot as running, while NextFrame and Delay return untracked handles.
 */
using System;
using System.Collections;
using UnityEngine;

namespace EvmeRen.Tools;

public static class CoroutineTools {
    public static bool Start(MonoBehaviour owner, ref Coroutine? handle, IEnumerator job) {
        if (owner == null) {
            throw new ArgumentNullException(nameof(owner));
        }
        if (job == null) {
            throw new ArgumentNullException(nameof(job));
        }
        // An occupied slot blocks a second start and the new job is not run; the slot is not
        // cleared when the job ends by itself, so Stop or Restart is needed before Start succeeds
        // again.
        if (handle != null) {
            return false;
        }

        handle = owner.StartCoroutine(job);
        return true;
    }

    public static bool Stop(MonoBehaviour owner, ref Coroutine? handle) {
        if (owner == null) {
            throw new ArgumentNullException(nameof(owner));
        }
        if (handle == null) {
            return false;
        }

        owner.StopCoroutine(handle);
        handle = null;
        return true;
    }

    public static bool Restart(MonoBehaviour owner, ref Coroutine? handle, IEnumerator job) {
        // Stop's result is ignored, so an empty slot still restarts cleanly.
        Stop(owner, ref handle);
        return Start(owner, ref handle, job);
    }

    public static Coroutine NextFrame(MonoBehaviour owner, Action action) {
        if (owner == null) {
            throw new ArgumentNullException(nameof(owner));
        }
        if (action == null) {
            throw new ArgumentNullException(nameof(action));
        }

        return owner.StartCoroutine(NextFrameWait(action));
    }

    public static Coroutine Delay(MonoBehaviour owner, float seconds, Action action) {
        if (owner == null) {
            throw new ArgumentNullException(nameof(owner));
        }
        if (action == null) {
            throw new ArgumentNullException(nameof(action));
        }

        return owner.StartCoroutine(DelayWait(seconds, action));
    }

    private static IEnumerator NextFrameWait(Action action) {
        // Yielding null resumes after one frame.
        yield return null;
        action();
    }

    private static IEnumerator DelayWait(float seconds, Action action) {
        yield return new WaitForSeconds(seconds);
        action();
    }
}
