/*
 * Looks up Dawn registry entries by NamespacedKey and logs a warning on a miss. OnFreeze defers
 * work until a registry is frozen, and Resolve fetches an entry and can read a value from it. The
 * obsolete Add overloads combine the two, resolving after the freeze and passing the result to a
 * callback. A read that returns a destroyed Unity object is also reported as missing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Dawn;
using UnityEngine;

namespace EvmeRen.Tools;

public static class DawnFindResource {
    [Obsolete("Use OnFreeze and Resolve instead")]
    public static void Add<TInfo>(Registry<TInfo>? registry, NamespacedKey<TInfo>? key, Action<TInfo> assign)
        where TInfo : INamespaced<TInfo> {
        // Unlike OnFreeze and Resolve, the Add overloads log and return on missing arguments
        // rather than throwing.
        if (registry == null) {
            Log.Warn($"Dawn resource {key} could not be found because its registry is missing");
            return;
        }

        if (assign == null) {
            Log.Warn($"Dawn resource {key} could not be assigned because its action is missing");
            return;
        }

        OnFreeze(registry, () => {
            // Runs at freeze time, so assign is called only when the key resolves; a miss is
            // logged inside Resolve and nothing is assigned.
            if (Resolve(registry, key!, out TInfo? info)) {
                assign(info!);
            }
        });
    }

    [Obsolete("Use OnFreeze and Resolve")]
    public static void Add<TInfo, TValue>(Registry<TInfo>? registry, NamespacedKey<TInfo>? key,
        Func<TInfo, TValue> read, Action<TValue> assign)
        where TInfo : INamespaced<TInfo>
        where TValue : class? {
        // Uses the value's type name as the log label, e.g. a reader returning AudioClip logs as
        // "AudioClip".
        Add(registry, key, read, typeof(TValue).Name, assign);
    }

    [Obsolete("Use OnFreeze and Resolve")]
    public static void Add<TInfo, TValue>(Registry<TInfo>? registry, NamespacedKey<TInfo>? key,
        Func<TInfo, TValue> read, string name, Action<TValue> assign)
        where TInfo : INamespaced<TInfo>
        where TValue : class? {
        if (registry == null) {
            Log.Warn($"Dawn resource {name} could not be found because its registry is missing");
            return;
        }

        if (read == null) {
            Log.Warn($"Dawn resource {name} could not be read because its reader is missing");
            return;
        }

        if (assign == null) {
            Log.Warn($"Dawn resource {name} could not be assigned because its action is missing");
            return;
        }

        OnFreeze(registry, () => {
            if (Resolve(registry, key!, read, name, out TValue? value)) {
                assign(value!);
            }
        });
    }

    public static void OnFreeze<TInfo>(Registry<TInfo> registry, Action action) where TInfo : INamespaced<TInfo> {
        if (registry == null) {
            throw new ArgumentNullException(nameof(registry));
        }
        if (action == null) {
            throw new ArgumentNullException(nameof(action));
        }

        // A registry that is already frozen runs the action at once, so callers arriving after the
        // freeze get their action run instead of waiting on the event.
        if (registry.IsFrozen) {
            action();
            return;
        }

        registry.OnFreeze += action;
    }

    public static bool Resolve<TInfo>(Registry<TInfo> registry, NamespacedKey<TInfo> key, out TInfo? info)
        where TInfo : INamespaced<TInfo> {
        info = default;

        if (registry == null) {
            throw new ArgumentNullException(nameof(registry));
        }
        if (key == null) {
            throw new ArgumentNullException(nameof(key));
        }
        
        if (registry.TryGetValue(key, out info)) {
            return true;
        }

        // Resets info so a failed lookup hands back the default, whatever TryGetValue wrote.
        info = default;
        Log.Warn($"Dawn resource {key} is missing");
        return false;
    }

    [Obsolete("Use Resolve with a name param")]
    public static bool Resolve<TInfo, TValue>(Registry<TInfo> registry, NamespacedKey<TInfo> key,
        Func<TInfo, TValue> read, out TValue? value)
        where TInfo : INamespaced<TInfo>
        where TValue : class? {
        return Resolve(registry, key, read, typeof(TValue).Name, out value);
    }

    public static bool Resolve<TInfo, TValue>(Registry<TInfo> registry, NamespacedKey<TInfo> key,
        Func<TInfo, TValue> read, string name, out TValue? value)
        where TInfo : INamespaced<TInfo>
        where TValue : class? {
        value = default;

        if (registry == null) {
            throw new ArgumentNullException(nameof(registry));
        }
        if (key == null) {
            throw new ArgumentNullException(nameof(key));
        }
        if (read == null) {
            throw new ArgumentNullException(nameof(read));
        }
        // name only labels warnings and does not affect the lookup.
        if (name == null) {
            throw new ArgumentNullException(nameof(name));
        }

        if (!Resolve(registry, key, out TInfo? info)) {
            return false;
        }

        TValue? candidate = read(info!);
        // A reader may return null or an object Unity has destroyed; either counts as missing and
        // leaves value at its default.
        if (Missing(candidate)) {
            Log.Warn($"Dawn resource value for {name} is missing");
            return false;
        }

        value = candidate;
        return true;
    }

    private static bool Missing<TValue>([NotNullWhen(false)] TValue? value) where TValue : class? {
        if (value == null) {
            return true;
        }
        // A plain == null on the generic value compares references, so a destroyed
        // UnityEngine.Object needs the cast to reach Unity's overloaded equality, which reports it
        // as null.
        return value is UnityEngine.Object unityObject && unityObject == null;
    }
}
