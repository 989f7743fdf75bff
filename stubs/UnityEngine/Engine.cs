// Stand-in for the Unity engine's player loop (a host program, not rebuilt): the host's part,
// the example or a test, calls Engine.Step to run one frame.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public static class Time {
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
    public static float realtimeSinceStartup { get; internal set; }
}

public class YieldInstruction {
}

public sealed class WaitForSeconds : YieldInstruction {
    internal readonly float seconds;

    public WaitForSeconds(float seconds) {
        this.seconds = seconds;
    }
}

public sealed class Coroutine : YieldInstruction {
    internal readonly MonoBehaviour owner;
    internal readonly IEnumerator routine;
    internal bool done;
    internal int lastFrame;
    internal float resumeAt;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
        this.owner = owner;
        this.routine = routine;
    }

    internal void Resume() {
        lastFrame = Engine.frame;
        done = !routine.MoveNext();
        resumeAt = !done && routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
    }
}

public static class Engine {
    internal static int frame;
    private static readonly List<Coroutine> coroutines = new();
    private static HashSet<(Collider trigger, Collider other)> touching = new();

    /// <summary>
    /// One frame: advances Time, sends Update, resumes coroutines, sends LateUpdate, then the
    /// trigger messages of overlapping colliders.
    /// </summary>
    public static void Step(float deltaTime = 0.02f) {
        frame++;
        Time.deltaTime = deltaTime;
        Time.time += deltaTime;
        // This only advances by the step, unlike Unity, where it follows the real clock.
        Time.realtimeSinceStartup += deltaTime;
        Broadcast("Update");
        foreach (Coroutine coroutine in coroutines.ToArray()) {
            if (coroutine.done || coroutine.owner == null || !coroutine.owner.gameObject.activeInHierarchy) {
                coroutines.Remove(coroutine);
            } else if (coroutine.lastFrame < frame && Time.time >= coroutine.resumeAt) {
                coroutine.Resume();
            }
        }

        coroutines.RemoveAll(coroutine => coroutine.done);
        Broadcast("LateUpdate");
        // Trigger messages come after LateUpdate here, unlike Unity, which sends them during the
        // physics step before Update.
        SendTriggers();
    }

    internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
        Coroutine coroutine = new(owner, routine);
        coroutine.Resume();
        coroutines.Add(coroutine);
        return coroutine;
    }

    private static void Broadcast(string message) {
        MonoBehaviour[] behaviours = GameObject.live
            .Where(gameObject => gameObject.activeInHierarchy)
            .SelectMany(gameObject => gameObject.components.OfType<MonoBehaviour>())
            .ToArray();
        foreach (MonoBehaviour behaviour in behaviours) {
            if (behaviour != null && behaviour.enabled && behaviour.gameObject.activeInHierarchy) {
                behaviour.Send(message);
            }
        }
    }

    /// <summary>
    /// A trigger collider that overlaps another enabled collider, when either has a Rigidbody,
    /// gets OnTriggerEnter, then OnTriggerStay each frame, then OnTriggerExit once apart.
    /// </summary>
    private static void SendTriggers() {
        Collider[] colliders = Object.FindObjectsByType<Collider>(FindObjectsSortMode.None).Where(collider => collider.enabled).ToArray();
        HashSet<(Collider, Collider)> now = new();
        foreach (Collider trigger in colliders.Where(collider => collider.isTrigger)) {
            foreach (Collider other in colliders) {
                bool hasBody = trigger.GetComponent<Rigidbody>() != null || other.GetComponent<Rigidbody>() != null;
                // Overlap is tested on bounding boxes alone, unlike Unity, which tests the
                // colliders' actual shapes.
                if (other != trigger && hasBody && trigger.bounds.Intersects(other.bounds)) {
                    now.Add((trigger, other));
                }
            }
        }

        foreach ((Collider trigger, Collider other) in now) {
            Send(trigger, touching.Contains((trigger, other)) ? "OnTriggerStay" : "OnTriggerEnter", other);
        }

        foreach ((Collider trigger, Collider other) in touching.Where(pair => !now.Contains(pair) && pair.trigger != null)) {
            Send(trigger, "OnTriggerExit", other);
        }

        touching = now;
    }

    /// <summary>
    /// Only the trigger's own GameObject is sent the message here, unlike Unity, which also sends
    /// it to the other collider's GameObject.
    /// </summary>
    private static void Send(Collider trigger, string message, Collider other) {
        foreach (MonoBehaviour behaviour in trigger.gameObject.components.OfType<MonoBehaviour>().ToArray()) {
            behaviour.Send(message, other);
        }
    }
}
