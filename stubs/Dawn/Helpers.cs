// Stand-in for DawnLib (an outside library no registry here serves): the item-saving colliders
// and the cleaned, ranged config bind that EvmeRen calls.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace Dawn.Internal {
    public static class ItemSaveDataHandler {
        private static readonly List<Collider> colliders = new();

        /// <summary>
        /// The colliders whose items are saved with the ship.
        /// </summary>
        public static IReadOnlyList<Collider> Colliders => colliders;

        public static void AddColliderForItemSaving(Collider collider) {
            colliders.Add(collider);
        }
    }
}

namespace Dawn.Utils {
    public static class ConfigFileExtensions {
        private const string InvalidCharacters = "=\n\t\\\"'[]";

        /// <summary>
        /// Binds a setting limited to [minValue, maxValue], its section and key cleaned of the
        /// characters a config file cannot hold.
        /// </summary>
        public static ConfigEntry<T> CleanedBind<T>(this ConfigFile file, string section, string key, T defaultValue, string description, T minValue, T maxValue) where T : IComparable {
            ConfigDescription range = new(description, new AcceptableValueRange<T>(minValue, maxValue));
            return file.Bind(Clean(section), Clean(key), defaultValue, range);
        }

        private static string Clean(string text) => string.Concat(text.Where(character => !InvalidCharacters.Contains(character)));
    }
}
