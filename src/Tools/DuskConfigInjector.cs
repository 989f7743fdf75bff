using System;
using System.Linq;
using BepInEx.Configuration;
using Dawn;
using Dawn.Utils;
using Dusk;
using static EvmeRen.Log;

namespace EvmeRen.Tools;

/// <summary>
/// Reads and binds config entries owned by another Dusk plugin.
/// </summary>
public class DuskConfigInjector
{
    /// <summary>
    /// GUID of the plugin whose Dusk config file receives this binder.
    /// </summary>
    public readonly string dawnModGUID;

    /// <summary>
    /// The GUID is only checked for null here; Bind later warns and returns null when it is blank
    /// or whitespace.
    /// </summary>
    public DuskConfigInjector(string dawnModGUID)
    {
        this.dawnModGUID = dawnModGUID ?? throw new ArgumentNullException(nameof(dawnModGUID));
    }

    /// <summary>
    /// Reads the first entry with the given key from the target plugin&apos;s Dusk config, in any section.
    /// </summary>
    /// <typeparam name="T">Expected value type of the config entry.</typeparam>
    /// <param name="dawnModGUID">GUID of the plugin whose config contains the entry.</param>
    /// <param name="settingName">Key of the config entry to read.</param>
    /// <returns>The entry value; default(T) when missing or malformed.</returns>
    [Obsolete("Use Read with a section param")]
    public static T Read<T>(string dawnModGUID, string settingName)
    {
        // Blank input warns and returns default(T) instead of throwing, so callers can read
        // optional settings from mods that may not be loaded.
        if (string.IsNullOrWhiteSpace(dawnModGUID))
        {
            Warn("Dusk config could not be read because the mod GUID is empty");
            return default;
        }

        if (string.IsNullOrWhiteSpace(settingName))
        {
            Warn("Dusk config could not be read because the setting name is empty");
            return default;
        }

        DuskMod? duskMod = DuskMod.AllMods.FirstOrDefault(duskMod => duskMod.Plugin.GUID == dawnModGUID);
        if (duskMod is null)
        {
            Warn($"Dusk config could not be read because {dawnModGUID} is missing");
            return default;
        }

        // Only the key is compared, so when two sections hold the same key the first entry in
        // ConfigEntries order wins, whichever section it is in.
        ConfigEntryBase? configBase = duskMod.ConfigEntries.FirstOrDefault(configEntry => configEntry.Definition.Key == settingName);
        if (configBase is null)
        {
            Warn($"Dusk config setting {settingName} is missing");
            return default;
        }

        // The type test is exact: asking for int when the entry is ConfigEntry<float> gives
        // default(T), not a converted value.
        if (configBase is not ConfigEntry<T> configEntry)
        {
            Warn($"Dusk config setting {settingName} has the wrong value type");
            return default;
        }

        return configEntry.Value;
    }

    /// <summary>
    /// Reads one setting from the target plugin&apos;s Dusk config.
    /// </summary>
    /// <typeparam name="T">Expected value type of the config entry.</typeparam>
    /// <param name="dawnModGUID">GUID of the plugin whose Dusk config file contains the setting.</param>
    /// <param name="section">Config section containing the setting.</param>
    /// <param name="settingName">Config key to read.</param>
    /// <returns>The setting value, or <see langword="default"/> when unavailable.</returns>
    public static T Read<T>(string dawnModGUID, string section, string settingName)
    {
        // Null arguments throw, but empty or whitespace strings only warn and return default, so
        // the two cases behave differently.
        if (dawnModGUID is null)
        {
            throw new ArgumentNullException(nameof(dawnModGUID));
        }

        if (section is null)
        {
            throw new ArgumentNullException(nameof(section));
        }

        if (settingName is null)
        {
            throw new ArgumentNullException(nameof(settingName));
        }

        if (string.IsNullOrWhiteSpace(dawnModGUID))
        {
            Warn("Dusk config could not be read because the mod GUID is empty");
            return default;
        }

        if (string.IsNullOrWhiteSpace(section))
        {
            Warn("Dusk config could not be read because the section is empty");
            return default;
        }

        if (string.IsNullOrWhiteSpace(settingName))
        {
            Warn("Dusk config could not be read because the setting name is empty");
            return default;
        }

        DuskMod? duskMod = DuskMod.AllMods.FirstOrDefault(duskMod => duskMod.Plugin.GUID == dawnModGUID);
        if (duskMod is null)
        {
            Warn($"Dusk config could not be read because {dawnModGUID} is missing");
            return default;
        }

        // Section and key must both match exactly, ordinal and case-sensitive, so a wrong case
        // counts as missing.
        ConfigEntryBase? configBase = duskMod.ConfigEntries.FirstOrDefault(configEntry =>
            configEntry.Definition.Section == section && configEntry.Definition.Key == settingName);
        if (configBase is null)
        {
            Warn($"Dusk config setting {section}/{settingName} is missing");
            return default;
        }

        // ConfigEntry<T> is matched exactly, as in the older overload; no conversion is tried.
        if (configBase is not ConfigEntry<T> configEntry)
        {
            Warn($"Dusk config setting {section}/{settingName} has the wrong value type");
            return default;
        }

        return configEntry.Value;
    }

    /// <summary>
    /// Creates a config entry on the target plugin&apos;s Dusk config.
    /// </summary>
    /// <typeparam name="T">Type of the config value.</typeparam>
    /// <param name="section">Config section used to group the setting.</param>
    /// <param name="settingName">Config key to create or reuse.</param>
    /// <param name="defaultValue">Initial value when the setting is new.</param>
    /// <param name="description">Help text of the setting.</param>
    /// <returns>The bound entry, or <see langword="null"/> when the target config could not be used.</returns>
    public ConfigEntry<T>? Bind<T>(string section, string settingName, T defaultValue, string description)
    {
        if (section is null)
        {
            throw new ArgumentNullException(nameof(section));
        }

        if (settingName is null)
        {
            throw new ArgumentNullException(nameof(settingName));
        }

        if (description is null)
        {
            throw new ArgumentNullException(nameof(description));
        }

        // The GUID comes from the constructor, which rejects only null, so a blank GUID is caught
        // here at bind time.
        if (string.IsNullOrWhiteSpace(dawnModGUID))
        {
            Warn("Dusk config could not be made because the mod GUID is empty");
            return null;
        }

        if (string.IsNullOrWhiteSpace(section))
        {
            Warn("Dusk config could not be made because the section is empty");
            return null;
        }

        if (string.IsNullOrWhiteSpace(settingName))
        {
            Warn("Dusk config could not be made because the setting name is empty");
            return null;
        }

        // Each call searches DuskMod.AllMods again, so binding before the target mod is registered
        // returns null instead of failing later.
        DuskMod? duskMod = DuskMod.AllMods.FirstOrDefault(duskMod => duskMod.Plugin.GUID == dawnModGUID);
        if (duskMod is null)
        {
            Warn($"Dusk config could not be made because {dawnModGUID} is missing");
            return null;
        }

        using ConfigContext configContext = duskMod.ConfigManager.CreateConfigSection(section);
        // The section context is disposed as soon as this one entry is bound, so every call opens
        // its own section context.
        return configContext.Bind(settingName, description, defaultValue);
    }

    /// <summary>
    /// Creates a range-limited config entry on the target plugin&apos;s Dusk config file.
    /// </summary>
    /// <typeparam name="T">Comparable type of the config value.</typeparam>
    /// <param name="section">Config section used to group the setting.</param>
    /// <param name="settingName">Config key to create or reuse.</param>
    /// <param name="defaultValue">Initial value when the setting is new.</param>
    /// <param name="description">Help text of the setting.</param>
    /// <param name="minValue">Smallest allowed value.</param>
    /// <param name="maxValue">Largest allowed value.</param>
    /// <returns>The bound entry, or <see langword="null"/> when the target config could not be used.</returns>
    public ConfigEntry<T>? Bind<T>(string section, string settingName, T defaultValue, string description, T minValue, T maxValue) where T : IComparable
    {
        if (section is null)
        {
            throw new ArgumentNullException(nameof(section));
        }

        if (settingName is null)
        {
            throw new ArgumentNullException(nameof(settingName));
        }

        if (description is null)
        {
            throw new ArgumentNullException(nameof(description));
        }

        if (string.IsNullOrWhiteSpace(dawnModGUID))
        {
            Warn("Dusk config could not be made because the mod GUID is empty");
            return null;
        }

        if (string.IsNullOrWhiteSpace(section))
        {
            Warn("Dusk config could not be made because the section is empty");
            return null;
        }

        if (string.IsNullOrWhiteSpace(settingName))
        {
            Warn("Dusk config could not be made because the setting name is empty");
            return null;
        }

        DuskMod? duskMod = DuskMod.AllMods.FirstOrDefault(duskMod => duskMod.Plugin.GUID == dawnModGUID);
        if (duskMod is null)
        {
            Warn($"Dusk config could not be made because {dawnModGUID} is missing");
            return null;
        }

        // This overload binds straight on the config file with the min and max bounds instead of
        // going through a section context.
        return duskMod.ConfigManager.File.CleanedBind(section, settingName, defaultValue, description, minValue, maxValue);
    }
}
