/*
 * Plugin entry point. Awake first stores the logger that the other classes write to, then creates
 * one Harmony instance and passes it to each init step in turn. MyPluginInfo holds the plugin's
 * identifier, name and version strings.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;

namespace WinterLodge;

[BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
[BepInDependency("com.github.teamxiaolan.dawnlib", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("mrov.WeatherRegistry", BepInDependency.DependencyFlags.HardDependency)]
public class Plugin : BaseUnityPlugin
{
    internal static new BepInEx.Logging.ManualLogSource Logger = null!;
    private void Awake()
    {
        Logger = base.Logger;
        Harmony harmony = new("WinterLodge");
        // Footsteps are not weather related.
        harmony.PatchAll(typeof(TerrainFootsteps));
        WinterLodgeWeather.Init(Config, harmony);
        FestiveScene.Init(Config, harmony);
        SnowShipShelter.Init();
        Logger.LogInfo($"Plugin {MyPluginInfo.PLUGIN_GUID} {MyPluginInfo.PLUGIN_VERSION} is loaded!");
    }
}

public static class MyPluginInfo
{
    public const string PLUGIN_GUID = "WinterLodge";
    public const string PLUGIN_NAME = "WinterLodge";
    public const string PLUGIN_VERSION = "1.2.0";
}
