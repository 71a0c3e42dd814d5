/*
 * Checks that weather weights on the configured level come from the loaded settings, while other
 * levels or disabled custom odds fall back to WeatherRegistry's defaults.
 */
using WeatherRegistry;
using WinterLodge.Example;
using Xunit;

namespace WinterLodge.Tests;

public class WeatherTests
{
    [Fact]
    public void TheMoonsWeatherWeightsComeFromTheSettings() =>
        Assert.Equal("None 25 (Level), Snowy 60 (Level), Eclipsed 10 (Level), Foggy 5 (Level), Rainy 0 (Level)",
            Host.WeatherWeights(Host.Level));

    [Fact]
    public void AnotherLevelOrCustomOddsOffKeepsWeatherRegistrysAnswer()
    {
        const string own = "None 100 (Default), Snowy 30 (Default), Eclipsed 20 (Default), Foggy 40 (Default), Rainy 70 (Default)";
        Assert.Equal(own, Host.WeatherWeights(Host.OtherLevel));
        Loaded.Setting<bool>("Weather", "CustomOdds").Value = false;
        try
        {
            Assert.Equal(own, Host.WeatherWeights(Host.Level));
        }
        finally
        {
            // Restored even when the assertion fails, because the first test expects custom odds
            // to be on.
            Loaded.Setting<bool>("Weather", "CustomOdds").Value = true;
        }
    }

    /// <summary>
    /// The expected 25 is the None weight from the first test, so the lookup follows the weather
    /// type, not the name "Clear".
    /// </summary>
    [Fact]
    public void TheVanillaNoneTypeUsesWeightClearWhateverItsName() =>
        Assert.Equal((25, Enums.WeatherWeightType.Level),
            new Weather("Clear", LevelWeatherType.None, 100).GetWeightWithOrigin(Host.Level));
}
