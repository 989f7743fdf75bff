/*
 * Holds compile-time constant strings for the plugin identifier, display name and version.
 */
namespace EvmeRen;

public static class MyPluginInfo {
  public const string PLUGIN_GUID = "EvmeRen";
  public const string PLUGIN_NAME = "EvmeRen";
  public const string PLUGIN_VERSION = "0.0.8";
}
