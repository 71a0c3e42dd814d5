/*
 * The host's part, in place of the game: it creates the round, registers the moon with DawnLib,
 * loads the plug-in as BepInEx does and freezes the moon registry. The example's start and the
 * tests both go through it.
 */
using Dawn;
using UnityEngine;

namespace WinterLodge.Example;

public static class Host
{
    public const string NormalScene = "WinterLodgeScene";
    public const string FestiveScene = "WinterLodgeFestiveScene";

    public static SelectableLevel Level { get; } = new() { sceneName = NormalScene, PlanetName = "Winter Lodge" };
    public static DawnMoonInfo Moon { get; } = new(Level, new CustomMoonSceneInfo(NormalScene, 100),
        new CustomMoonSceneInfo(FestiveScene, 100));
    public static Plugin? Plugin { get; private set; }

    /// <summary>Starts the game's side once per process: Harmony's patches are process-wide.</summary>
    public static Plugin Start()
    {
        if (Plugin != null) return Plugin;
        StartOfRound.Instance = new StartOfRound();
        RoundManager.Instance = new RoundManager();
        LethalContent.Moons.Add(Moon);
        Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        LethalContent.Moons.Freeze();
        return Plugin;
    }
}
