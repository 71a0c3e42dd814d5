/*
 * The host's part, in place of the game: it creates the round, registers the moon with DawnLib,
 * loads the plug-in as BepInEx does and freezes the moon registry. A landing sets the round's
 * level, rolls the moon's scene through DawnLib, loads it and spawns; a take-off unloads it. The
 * example's start and the tests both go through it.
 */
using System.Linq;
using Dawn;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace WinterLodge.Example;

public static class Host
{
    public const string NormalScene = "WinterLodgeScene";
    public const string FestiveScene = "WinterLodgeFestiveScene";

    public static SelectableLevel Level { get; } = new()
    {
        sceneName = NormalScene,
        PlanetName = "Winter Lodge",
        Enemies = [new() { enemyType = new EnemyType { name = "Nutcracker" }, rarity = 40 }],
        spawnableScrap = [new(new Item { name = "GiftBox" }, 57), new(new Item { name = "Candy" }, 63), new(new Item { name = "Brush" }, 0)]
    };
    public static DawnMoonInfo Moon { get; } = new(Level, new CustomMoonSceneInfo(NormalScene, 100),
        new CustomMoonSceneInfo(FestiveScene, 100));
    public static Plugin? Plugin { get; private set; }
    /// <summary>The scene of the current landing, null between landings.</summary>
    public static string? Scene { get; private set; }

    /// <summary>Starts the game's side once per process: Harmony's patches are process-wide.</summary>
    public static Plugin Start()
    {
        if (Plugin != null) return Plugin;
        StartOfRound.Instance = new StartOfRound();
        StartOfRound.Instance.allItemsList.itemsList = [.. Level.spawnableScrap.Select(s => s.spawnableItem!),
            new Item { name = "SodaCanRed" }];
        RoundManager.Instance = new RoundManager();
        LethalContent.Moons.Add(Moon);
        Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        LethalContent.Moons.Freeze();
        return Plugin;
    }

    /// <summary>One landing on the moon: its scene rolled by DawnLib and loaded, then the spawns.</summary>
    public static string Land()
    {
        StartOfRound.Instance!.currentLevel = RoundManager.Instance!.currentLevel = Level;
        Scene = Moon.RollScene(new SpawnWeightContext(Moon))!.SceneName;
        SceneManager.LoadScene(Scene);
        RoundManager.Instance.RefreshEnemiesList();
        RoundManager.Instance.SpawnScrapInLevel();
        return Scene;
    }

    public static void TakeOff()
    {
        if (Scene != null) SceneManager.UnloadScene(Scene);
        Scene = null;
    }

    /// <summary>The level's enemy and scrap weights, as "name weight" pairs.</summary>
    public static string Weights() => string.Join(", ",
        Level.Enemies.Select(e => $"{e.enemyType!.name} {e.rarity}")
            .Concat(Level.spawnableScrap.Select(s => $"{s.spawnableItem!.name} {s.rarity}")));
}
