// Stand-in for the BepInEx mod loader (a host program, not rebuilt): the plug-in attributes and
// base class, settings kept in memory, and log sources written to the console.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx {
    [Flags]
    public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute {
        public BepInPlugin(string GUID, string Name, string Version) {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute {
        /// <summary>
        /// Both arguments are dropped here, unlike BepInEx, which keeps the dependency's GUID and
        /// flags on the attribute.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) {
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour {
        /// <summary>
        /// This config lives only in memory with no file behind it, unlike BepInEx, whose
        /// ConfigFile is read from and saved to a .cfg file.
        /// </summary>
        public ConfigFile Config { get; } = new();
    }
}

namespace BepInEx.Configuration {
    public class ConfigDefinition {
        public ConfigDefinition(string section, string key) {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }
    }

    public abstract class AcceptableValueBase {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable {
        public AcceptableValueRange(T minValue, T maxValue) {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value) {
            return MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        }
    }

    public class ConfigDescription {
        /// <summary>
        /// The tags are dropped here, unlike BepInEx, which keeps them in a Tags property.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags) {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class ConfigEntryBase {
        protected ConfigEntryBase(ConfigDefinition definition, ConfigDescription description) {
            Definition = definition;
            Description = description;
        }

        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
    }

    /// <summary>
    /// A value outside the description's acceptable values is clamped into them.
    /// </summary>
    public sealed class ConfigEntry<T> : ConfigEntryBase {
        private T value;

        internal ConfigEntry(ConfigDefinition definition, T defaultValue, ConfigDescription description) : base(definition, description) {
            Value = defaultValue;
        }

        public T Value {
            get => value;
            // Setting a value raises no SettingChanged event here, unlike BepInEx, whose entries
            // raise it when the value changes.
            set => this.value = Description?.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
        }
    }

    /// <summary>
    /// Entries by section and key; binding an existing one gives it back unchanged.
    /// </summary>
    public class ConfigFile {
        private readonly Dictionary<(string, string), ConfigEntryBase> entries = new();

        public ICollection<ConfigEntryBase> Values => entries.Values;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) {
            if (!entries.TryGetValue((section, key), out ConfigEntryBase entry)) {
                entry = new ConfigEntry<T>(new ConfigDefinition(section, key), defaultValue, configDescription);
                entries[(section, key)] = entry;
            }

            return (ConfigEntry<T>)entry;
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }
    }
}

namespace BepInEx.Logging {
    [Flags]
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32, All = 63 }

    public class ManualLogSource {
        public ManualLogSource(string sourceName) {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void Log(LogLevel level, object data) {
            // Logging only writes the line to the console here, unlike BepInEx, which passes each
            // log event to its registered listeners.
            Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
        }

        public void LogInfo(object data) {
            Log(LogLevel.Info, data);
        }
    }

    public static class Logger {
        public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
    }
}
