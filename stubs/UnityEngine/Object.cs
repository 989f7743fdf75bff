// Stand-in for the Unity engine (a host program, not rebuilt): objects, components and their
// lifetime, only as far as EvmeRen's code, its example and its tests use them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine;

public enum FindObjectsSortMode { None, InstanceID }

public enum FindObjectsInactive { Exclude, Include }

public class Object {
    internal bool destroyed;

    public string name { get; set; } = "";

    /// <summary>
    /// As in Unity, a destroyed object compares equal to null.
    /// </summary>
    public static bool operator ==(Object a, Object b) {
        bool aNull = a is null || a.destroyed;
        bool bNull = b is null || b.destroyed;
        return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);

    public static implicit operator bool(Object obj) => obj != null;

    public override bool Equals(object other) => ReferenceEquals(this, other);

    public override int GetHashCode() => base.GetHashCode();

    /// <summary>
    /// Unlike Unity, which destroys objects at the end of the frame, this stub destroys them at
    /// once. OnDisable and OnDestroy run immediately, and the object compares equal to null right
    /// away.
    /// </summary>
    public static void Destroy(Object obj) {
        if (obj == null) {
            return;
        }

        if (obj is GameObject gameObject) {
            foreach (Component component in gameObject.components.ToArray()) {
                Destroy(component);
            }

            GameObject.live.Remove(gameObject);
        } else if (obj is Component component) {
            if (component is MonoBehaviour behaviour) {
                if (behaviour.enabled && behaviour.gameObject.activeInHierarchy) {
                    behaviour.Send("OnDisable");
                }

                behaviour.Send("OnDestroy");
            }

            component.gameObject.components.Remove(component);
        }

        obj.destroyed = true;
    }

    /// <summary>
    /// Copies the GameObject that holds the original, with a shallow copy of each of its components.
    /// </summary>
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object {
        // Unlike Unity, which copies the child hierarchy and remaps internal references, this copy
        // has no children. Its components share reference fields with the original, and every
        // copied behaviour gets Awake even under an inactive parent.
        GameObject source = original is Component component ? component.gameObject : (GameObject)(Object)original;
        GameObject copy = new(source.name + "(Clone)");
        copy.transform.SetParent(parent, false);
        copy.transform.SetPositionAndRotation(position, rotation);
        T result = original is GameObject ? (T)(Object)copy : null;
        foreach (Component part in source.components.Where(part => part is not Transform)) {
            Component clone = (Component)part.MemberwiseClone();
            clone.gameObject = copy;
            copy.components.Add(clone);
            result ??= ReferenceEquals(part, original) ? (T)(Object)clone : null;
        }

        foreach (MonoBehaviour behaviour in copy.components.OfType<MonoBehaviour>().ToArray()) {
            behaviour.Send("Awake");
        }

        return result;
    }

    /// <summary>
    /// This stub ignores sortMode; Unity sorts by instance ID when asked.
    /// </summary>
    public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object {
        return FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);
    }

    public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object {
        return GameObject.live
            .Where(gameObject => findObjectsInactive == FindObjectsInactive.Include || gameObject.activeInHierarchy)
            .SelectMany(gameObject => gameObject.components)
            .OfType<T>()
            .ToArray();
    }
}

public class ScriptableObject : Object {
}

public sealed class GameObject : Object {
    internal static readonly List<GameObject> live = new();
    internal readonly List<Component> components = new();

    public GameObject(string name = "GameObject") {
        this.name = name;
        transform = new Transform { gameObject = this };
        components.Add(transform);
        live.Add(this);
    }

    public Transform transform { get; }

    public bool activeSelf { get; private set; } = true;

    public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Unity also sends OnEnable on activation, and OnDisable to enabled behaviours on child
    /// objects. This stub only sends OnDisable to this object's own behaviours.
    /// </summary>
    public void SetActive(bool value) {
        bool wasActive = activeInHierarchy;
        activeSelf = value;
        if (wasActive && !activeInHierarchy) {
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().Where(behaviour => behaviour.enabled).ToArray()) {
                behaviour.Send("OnDisable");
            }
        }
    }

    /// <summary>
    /// As in Unity, the new component's Awake runs at once when the object is active.
    /// </summary>
    public T AddComponent<T>() where T : Component {
        T component = (T)Activator.CreateInstance(typeof(T), true);
        component.gameObject = this;
        components.Add(component);
        if (component is MonoBehaviour behaviour && activeInHierarchy) {
            behaviour.Send("Awake");
        }

        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public bool TryGetComponent<T>(out T component) {
        component = GetComponent<T>();
        return component != null;
    }
}

public class Component : Object {
    public GameObject gameObject { get; internal set; }

    public Transform transform => gameObject.transform;

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
}

public class Behaviour : Component {
    private bool isEnabled = true;

    public bool enabled {
        get => isEnabled;
        // Turning a behaviour back on sends no OnEnable here, unlike Unity.
        set {
            bool wasEnabled = isEnabled;
            isEnabled = value;
            if (wasEnabled && !value && this is MonoBehaviour behaviour && gameObject.activeInHierarchy) {
                behaviour.Send("OnDisable");
            }
        }
    }
}

public class MonoBehaviour : Behaviour {
    private static readonly Dictionary<(Type, string, int), MethodInfo> messages = new();

    public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

    public void StopCoroutine(Coroutine routine) {
        routine.done = true;
    }

    /// <summary>
    /// Calls a message method such as Awake or OnTriggerEnter by name, as Unity does, when the
    /// behaviour has one.
    /// </summary>
    internal void Send(string message, params object[] args) {
        (Type, string, int) id = (GetType(), message, args.Length);
        if (!messages.TryGetValue(id, out MethodInfo method)) {
            for (Type type = GetType(); method == null && type != null; type = type.BaseType) {
                method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(candidate => candidate.Name == message && candidate.GetParameters().Length == args.Length);
            }

            messages[id] = method;
        }

        try {
            method?.Invoke(this, args);
        } catch (TargetInvocationException e) {
            ExceptionDispatchInfo.Capture(e.InnerException!).Throw();
        }
    }
}
