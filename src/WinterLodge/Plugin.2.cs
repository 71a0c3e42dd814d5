/*
 * Holds the plugin's identifier, name and version strings, and the four festive-mode choices.
 */
namespace WinterLodge;

public static class PluginInfo
{
    public const string PLUGIN_GUID = "WinterLodge";
    public const string PLUGIN_NAME = "WinterLodge";
    public const string PLUGIN_VERSION = "1.2.0";
}

public enum FestiveMode { Never, Random, DecemberOnly, Always }
