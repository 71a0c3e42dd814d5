/*
 * One load of the plug-in for all tests, through the example's host part: Harmony's patches and
 * the plug-in's statics are process-wide, so the tests run serially. The settings file is written
 * before the load, and the console is kept so that tests can read what the plug-in logged.
 */
using System;
using System.IO;
using BepInEx.Configuration;
using WinterLodge.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinterLodge.Tests;

internal static class Loaded
{
    private static readonly StringWriter log = new();

    static Loaded()
    {
        string config = Path.Combine("BepInEx", "config", "WinterLodge.cfg");
        Directory.CreateDirectory(Path.GetDirectoryName(config)!);
        File.WriteAllText(config, "[Festive]\nFestiveChance = 40\n");
        Console.SetOut(log);
        Host.Start();
    }

    public static Plugin Plugin => Host.Plugin!;

    /// <summary>What was logged since the mark, a length of the log taken earlier.</summary>
    public static string LogSince(int mark) => log.ToString()[mark..];

    public static int Mark => log.ToString().Length;

    /// <summary>One landing of the host's, with the festive Mode set first.</summary>
    public static string Land(FestiveMode mode)
    {
        Setting<FestiveMode>("Festive", "Mode").Value = mode;
        return Host.Land();
    }

    /// <summary>The entry that the plug-in bound under the key.</summary>
    public static ConfigEntry<T> Setting<T>(string section, string key) => Plugin.Config.Bind(section, key, default(T)!, "");
}
