/*
 * Checks the festive roll and the festive spawn weights on the host's level. Each test lands
 * through Loaded with a FestiveMode and FestiveSpawnWeights set first, then reads the Nutcracker's
 * and scrap's rarities or the log. Dispose takes off and turns FestiveSpawnWeights back on. A test
 * that changes a shared rarity or the moon list puts it back itself, and a test that lands twice
 * takes off in between.
 */
using System;
using System.Linq;
using System.Reflection;
using Dawn;
using WinterLodge.Example;
using Xunit;

namespace WinterLodge.Tests;

public class FestiveTests : IDisposable
{
    /// <summary>
    /// The host level's first enemy entry; its base rarity is 40, as TheUnloadPutsTheWeightsBack
    /// expects.
    /// </summary>
    private static SpawnableEnemyWithRarity Nutcracker => Host.Level.Enemies[0];
    /// <summary>
    /// First throws when no scrap entry has the name, so a misspelt item fails the test instead of
    /// reading 0.
    /// </summary>
    private static int Scrap(string name) => Host.Level.spawnableScrap.First(s => s.spawnableItem!.name == name).rarity;

    private static string LandWith(FestiveMode mode, bool spawnWeights = true)
    {
        // Written before the landing so the landing already sees it.
        Loaded.Setting<bool>("Festive", "FestiveSpawnWeights").Value = spawnWeights;
        return Loaded.Land(mode);
    }

    public void Dispose()
    {
        Host.TakeOff();
        Loaded.Setting<bool>("Festive", "FestiveSpawnWeights").Value = true;
    }

    [Fact]
    public void TheRollFollowsTheMode()
    {
        Assert.Equal(Host.NormalScene, LandWith(FestiveMode.Never));
        Host.TakeOff();
        Assert.Equal(Host.FestiveScene, LandWith(FestiveMode.Always));
    }

    [Fact]
    public void TheLevelsSceneNameFollowsTheLoadingScene()
    {
        LandWith(FestiveMode.Always);
        Assert.Equal(Host.FestiveScene, Host.Level.sceneName);
        Host.TakeOff();
        LandWith(FestiveMode.Never);
        Assert.Equal(Host.NormalScene, Host.Level.sceneName);
    }

    [Fact]
    public void AFestiveLandingScalesTheNutcracker()
    {
        LandWith(FestiveMode.Always);
        Assert.Equal(100, Nutcracker.rarity);
    }

    [Fact]
    public void AFestiveLandingScalesTheScrapAndGivesTheExtras()
    {
        int mark = Loaded.Mark;
        LandWith(FestiveMode.Always);
        // GiftBox is up from its base 57 and Candy from 63. Brush and SodaCanRed, at 0 on the base
        // level, are the extras, so the log counts four items.
        Assert.Equal((200, 40, 15, 45), (Scrap("GiftBox"), Scrap("Candy"), Scrap("Brush"), Scrap("SodaCanRed")));
        Assert.Contains("[Festive] Festive scrap weights on 4 items", Loaded.LogSince(mark));
    }

    [Fact]
    public void TheUnloadPutsTheWeightsBack()
    {
        LandWith(FestiveMode.Always);
        Host.TakeOff();
        Assert.Equal((40, 57, 63, 0, 0),
            (Nutcracker.rarity, Scrap("GiftBox"), Scrap("Candy"), Scrap("Brush"), Scrap("SodaCanRed")));
    }

    /// <summary>
    /// Expected weights are out of 1000000: a chance of 25 gives 250000, 150 is held at 1000000 and
    /// -5 at 0. December with decemberAlways gives 1000000 in DecemberOnly and Random, DecemberOnly
    /// gives 0 in another month, and Never and Always ignore chance and date.
    /// </summary>
    [Theory]
    [InlineData(FestiveMode.Never, 100, true, 12, 0)]
    [InlineData(FestiveMode.Always, 0, false, 7, 1000000)]
    [InlineData(FestiveMode.DecemberOnly, 25, true, 12, 1000000)]
    [InlineData(FestiveMode.DecemberOnly, 25, false, 12, 250000)]
    [InlineData(FestiveMode.DecemberOnly, 25, true, 7, 0)]
    [InlineData(FestiveMode.Random, 25, true, 12, 1000000)]
    [InlineData(FestiveMode.Random, 25, false, 12, 250000)]
    [InlineData(FestiveMode.Random, 25, true, 7, 250000)]
    [InlineData(FestiveMode.Random, 150, false, 7, 1000000)]
    [InlineData(FestiveMode.Random, -5, false, 7, 0)]
    public void FestiveWeightTakesItsArmInOrder(FestiveMode mode, int chance, bool decemberAlways, int month, int expected) =>
        Assert.Equal(expected, FestiveScene.FestiveWeight(mode, chance, decemberAlways, new DateTime(2026, month, 24)));

    [Fact]
    public void ASecondCallDoesNotCompoundAndAnotherModsChangeBecomesTheBase()
    {
        LandWith(FestiveMode.Always);
        // A second refresh must scale from the base, so 100 stays 100. After the base changes to
        // 60, the same factor gives 150, just as 40 gave 100.
        RoundManager.Instance!.RefreshEnemiesList();
        Assert.Equal(100, Nutcracker.rarity);
        Nutcracker.rarity = 60;
        RoundManager.Instance.RefreshEnemiesList();
        Assert.Equal(150, Nutcracker.rarity);
        Host.TakeOff();
        Assert.Equal(60, Nutcracker.rarity);
        // Back to the shared base of 40 that later tests expect, since this take-off restored 60.
        Nutcracker.rarity = 40;
    }

    [Fact]
    public void AnotherLevelTheNormalSceneOrSpawnWeightsOffChangeNothing()
    {
        SelectableLevel other = new()
        {
            Enemies = [new() { enemyType = new EnemyType { name = "Nutcracker" }, rarity = 40 }],
            spawnableScrap = [new(new Item { name = "GiftBox" }, 57)]
        };
        LandWith(FestiveMode.Always);
        // Switched after landing, so only the refresh and the scrap spawn see the other level. Its
        // entry count staying 1 shows no extra was added.
        RoundManager.Instance!.currentLevel = other;
        RoundManager.Instance.RefreshEnemiesList();
        RoundManager.Instance.SpawnScrapInLevel();
        Assert.Equal((40, 57, 1), (other.Enemies[0].rarity, other.spawnableScrap[0].rarity, other.spawnableScrap.Count));
        Host.TakeOff();

        LandWith(FestiveMode.Never);
        Assert.Equal((40, 57), (Nutcracker.rarity, Scrap("GiftBox")));
        Host.TakeOff();

        Assert.Equal(Host.FestiveScene, LandWith(FestiveMode.Always, spawnWeights: false));
        Assert.Equal((40, 57), (Nutcracker.rarity, Scrap("GiftBox")));
    }

    [Fact]
    public void AnExtraItemAlreadyAboveZeroIsLeftAlone()
    {
        Host.Level.spawnableScrap.First(s => s.spawnableItem!.name == "Brush").rarity = 7;
        LandWith(FestiveMode.Always);
        Assert.Equal(7, Scrap("Brush"));
        Host.TakeOff();
        // The base level is shared by all tests, so Brush goes back to 0.
        Host.Level.spawnableScrap.First(s => s.spawnableItem!.name == "Brush").rarity = 0;
    }

    [Fact]
    public void AMoonListWithoutTheFestiveSceneLogsItsWarning()
    {
        var moons = LethalContent.Moons;
        LethalContent.Moons = new();
        LethalContent.Moons.Add(new DawnMoonInfo(new SelectableLevel(), new CustomMoonSceneInfo(Host.NormalScene, 100)));
        int mark = Loaded.Mark;
        try
        {
            typeof(FestiveScene).GetMethod("HookScenes", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null);
        }
        finally
        {
            // Restored in finally so the real moon list is back even when the invoked method
            // throws.
            LethalContent.Moons = moons;
        }
        Assert.Contains("No moon with WinterLodgeFestiveScene found", Loaded.LogSince(mark));
    }
}
