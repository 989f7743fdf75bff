/*
 * Thin wrappers that forward messages at a fixed level to the plugin's log source; only Debug is
 * filtered, by the bound config flag.
 */
using BepInEx.Logging;

namespace EvmeRen;

internal static class Log {
    internal static void Debug(string message) {
        // Needs ConfigManager.Bind to have run first, since DebugLogs holds null until then.
        if (ConfigManager.DebugLogs.Value) {
            Write(LogLevel.Debug, message);
        }
    }

    internal static void Info(string message) {
        Write(LogLevel.Info, message);
    }

    internal static void Warn(string message) {
        Write(LogLevel.Warning, message);
    }

    internal static void Error(string message) {
        Write(LogLevel.Error, message);
    }

    internal static void Fatal(string message) {
        Write(LogLevel.Fatal, message);
    }

    private static void Write(LogLevel logLevel, string message) {
        Plugin.mls.Log(logLevel, message);
    }
}
