/*
 * Stand-in for WeatherRegistry, the weather library whose weights the plug-in patches, which is
 * not served here: a weather with its name, its vanilla type and a weight of its own.
 */
using System.Runtime.CompilerServices;

namespace WeatherRegistry;

public static class Enums
{
    public enum WeatherWeightType { Default, Weather, Level }
}

public class Weather(string name, LevelWeatherType vanillaWeatherType, int defaultWeight)
{
    public string Name { get; } = name;
    public LevelWeatherType VanillaWeatherType { get; } = vanillaWeatherType;
    public int DefaultWeight { get; } = defaultWeight;

    /// <summary>The weather's own weight, whatever the level.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public (int, Enums.WeatherWeightType) GetWeightWithOrigin(SelectableLevel level) =>
        (DefaultWeight, Enums.WeatherWeightType.Default);
}
