// Stand-in for Dusk (an outside library no registry here serves): the registered Dusk mods, each
// with its plug-in's identity and its config file.
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;

namespace Dusk;

public class DuskMod {
    private static readonly List<DuskMod> allMods = new();

    /// <summary>
    /// Registers the mod, as Dusk does when a plug-in registers with it.
    /// </summary>
    public DuskMod(BepInPlugin plugin, ConfigFile file) {
        Plugin = plugin;
        ConfigManager = new DuskConfigManager(file);
        allMods.Add(this);
    }

    public static IReadOnlyList<DuskMod> AllMods => allMods;

    public BepInPlugin Plugin { get; }

    public DuskConfigManager ConfigManager { get; }

    /// <summary>
    /// Every entry of the mod's config, those bound later included.
    /// </summary>
    public IEnumerable<ConfigEntryBase> ConfigEntries => ConfigManager.File.Values;
}

public class DuskConfigManager(ConfigFile file) {
    public ConfigFile File { get; } = file;

    public ConfigContext CreateConfigSection(string section) => new(File, section);
}

/// <summary>
/// Binds entries in one section of a config file.
/// </summary>
public sealed class ConfigContext(ConfigFile file, string section) : IDisposable {
    public ConfigEntry<T> Bind<T>(string key, string description, T defaultValue) {
        return file.Bind(section, key, defaultValue, description);
    }

    public void Dispose() {
    }
}
