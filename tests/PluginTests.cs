/*
 * Reads the log of the single load, whose settings come from the file Loaded writes with
 * FestiveChance 40.
 */
using Xunit;

namespace WinterLodge.Tests;

public class PluginTests
{
    [Fact]
    public void LoadingLogsTheVersionAndTheMoonWithTheFilesSettings()
    {
        string log = Loaded.LogSince(0);
        Assert.Contains("Plugin WinterLodge 1.2.0 is loaded!", log);
        Assert.Contains("Festive scene: Random, 40%, December always festive: True (Winter Lodge)", log);
    }
}
