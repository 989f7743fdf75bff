/*
 * Binds the single "Debug Logs" setting, off by default, which Log.Debug checks before writing
 * anything.
 */
using BepInEx.Configuration;

namespace EvmeRen;

internal static class ConfigManager {
    internal static ConfigEntry<bool> DebugLogs { get; private set; } = null!;

    internal static void Bind(ConfigFile config) {
        DebugLogs = config.Bind(
            "Internal",
            "Debug Logs",
            false,
            "If true, allows debug logging"
        );
    }
}
