/*
 * Replaces WeatherRegistry's weather weights on the lodge scenes with weights from the config.
 * Init binds an on/off switch and one weight for each of the four weathers, then applies the
 * Harmony patch. The postfix runs after each weight lookup and, when the switch is on and the
 * level is a lodge scene, overwrites the result with the configured weight.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using WeatherRegistry;

namespace WinterLodge;

/// <summary>
/// Weather for the lodge: configured weights instead of WeatherRegistry's own, for the lodge's scenes.
///
/// Each weather's weight on these maps is read from the config; weathers without a configured
/// weight get none.
/// </summary>
[HarmonyPatch(typeof(Weather), nameof(Weather.GetWeightWithOrigin))]
internal static class WinterLodgeWeather
{
    static readonly HashSet<string> Scenes = new HashSet<string> { "WinterLodgeScene", "WinterLodgeFestiveScene" };

    static ConfigEntry<bool> customOdds = null;
    /// <summary>
    /// Case-insensitive, so weather names match however WeatherRegistry capitalises them.
    /// </summary>
    static readonly Dictionary<string, ConfigEntry<int>> weights =
        new Dictionary<string, ConfigEntry<int>>(StringComparer.OrdinalIgnoreCase);

    internal static void Init(ConfigFile config, Harmony harmony)
    {
        customOdds = config.Bind("Weather", "CustomOdds", true,
            "Use the weights below for WinterLodge's weather. Off: WeatherRegistry's own weights decide.");

        Bind(config, "None", 25, "Clear weather");
        Bind(config, "Snowy", 60, "Snowy");
        Bind(config, "Eclipsed", 10, "Eclipsed");
        Bind(config, "Foggy", 5, "Foggy");

        harmony.PatchAll(typeof(WinterLodgeWeather));
    }

    static void Bind(ConfigFile config, string weather, int weight, string label)
    {
        // The None entry is saved under the key WeightClear, and every weight is limited to 0 to
        // 10000.
        weights[weather] = config.Bind("Weather", "Weight" + (weather == "None" ? "Clear" : weather), weight,
            new ConfigDescription(
                "Weight of " + label + " on WinterLodge. The weights are shares of their total.",
                new AcceptableValueRange<int>(0, 10000)));
    }

    [HarmonyPostfix]
    static void UseWinterLodgeWeights(Weather __instance, SelectableLevel level, ref (int, Enums.WeatherWeightType) __result)
    {
        // Returning leaves WeatherRegistry's own result unchanged.
        if (!customOdds.Value || level == null || !Scenes.Contains(level.sceneName))
        {
            return;
        }

        // The vanilla None weather is looked up under the None entry.
        string name = __instance.VanillaWeatherType == LevelWeatherType.None ? "None" : __instance.Name;
        // A weather without a configured entry gets weight 0, and negative values also become 0.
        int weight = weights.TryGetValue(name, out ConfigEntry<int> entry) ? Math.Max(0, entry.Value) : 0;

        __result = (weight, Enums.WeatherWeightType.Level);
    }
}
