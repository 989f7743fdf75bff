// Stand-in for DawnLib (an outside library no registry here serves): namespaced keys, registries
// that freeze once, and the Dawn info attached to the game's items and unlockables.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Dawn;

/// <summary>
/// Written and parsed as "namespace:key"; equal when both parts are.
/// </summary>
public class NamespacedKey {
    internal NamespacedKey(string @namespace, string key) {
        Namespace = @namespace;
        Key = key;
    }

    public string Namespace { get; }
    public string Key { get; }

    public static NamespacedKey From(string @namespace, string key) => new(@namespace, key);

    public static bool TryParse(string text, out NamespacedKey key) {
        string[] parts = text?.Split(':') ?? [];
        key = parts.Length == 2 && !string.IsNullOrWhiteSpace(parts[0]) && !string.IsNullOrWhiteSpace(parts[1]) ? From(parts[0], parts[1]) : null;
        return key != null;
    }

    public NamespacedKey<T> AsTyped<T>() => new(Namespace, Key);

    public override string ToString() => $"{Namespace}:{Key}";

    public override bool Equals(object obj) => obj is NamespacedKey other && other.Namespace == Namespace && other.Key == Key;

    public override int GetHashCode() => HashCode.Combine(Namespace, Key);
}

public sealed class NamespacedKey<T> : NamespacedKey {
    internal NamespacedKey(string @namespace, string key) : base(@namespace, key) {
    }
}

public interface INamespaced<T> {
    NamespacedKey<T> TypedKey { get; }
}

/// <summary>
/// Registering and freezing are the host's part; OnFreeze is raised once, when it freezes.
/// </summary>
public class Registry<TInfo> where TInfo : INamespaced<TInfo> {
    private readonly Dictionary<NamespacedKey, TInfo> entries = new();

    public event Action OnFreeze;

    public bool IsFrozen { get; private set; }

    public void Register(TInfo info) {
        entries[info.TypedKey] = info;
    }

    public void Freeze() {
        if (IsFrozen) {
            return;
        }

        IsFrozen = true;
        Action onFreeze = OnFreeze;
        OnFreeze = null;
        onFreeze?.Invoke();
    }

    public bool TryGetValue(NamespacedKey<TInfo> key, out TInfo value) => entries.TryGetValue(key, out value);
}

public sealed class DawnItemInfo : INamespaced<DawnItemInfo> {
    public DawnItemInfo(NamespacedKey<DawnItemInfo> key, Item item) {
        TypedKey = key;
        DawnInfoExtensions.Items.AddOrUpdate(item, this);
    }

    public NamespacedKey<DawnItemInfo> TypedKey { get; }
}

public sealed class DawnUnlockableItemInfo : INamespaced<DawnUnlockableItemInfo> {
    public DawnUnlockableItemInfo(NamespacedKey<DawnUnlockableItemInfo> key, UnlockableItem unlockable) {
        TypedKey = key;
        DawnInfoExtensions.Unlockables.AddOrUpdate(unlockable, this);
    }

    public NamespacedKey<DawnUnlockableItemInfo> TypedKey { get; }
}

/// <summary>
/// The info made for a game object, or null when none was.
/// </summary>
public static class DawnInfoExtensions {
    internal static readonly ConditionalWeakTable<Item, DawnItemInfo> Items = new();
    internal static readonly ConditionalWeakTable<UnlockableItem, DawnUnlockableItemInfo> Unlockables = new();

    public static DawnItemInfo GetDawnInfo(this Item item) => Items.TryGetValue(item, out DawnItemInfo info) ? info : null;

    public static DawnUnlockableItemInfo GetDawnInfo(this UnlockableItem unlockable) => Unlockables.TryGetValue(unlockable, out DawnUnlockableItemInfo info) ? info : null;
}
