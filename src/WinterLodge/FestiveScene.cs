/*
 * Lets the host's settings decide, once per landing, whether WinterLodge loads its festive or its
 * normal scene, and raises holiday spawn weights on festive landings. Init binds the settings,
 * puts a SceneWeight provider on each of the moon's scenes once DawnLib's moon list is frozen, and
 * patches the round's enemy refresh and scrap spawn. Both providers compute the same festive
 * share, so their weights add up to Scale. While the festive scene is loaded, the patches save
 * each weight they touch before writing the festive value. Unloading that scene writes the saved
 * weights back and clears the saved and written records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using Dawn;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace WinterLodge;

/// <summary>
/// How <see cref="FestiveScene"/> decides between the normal and the festive scene for each
/// landing. The scene is rolled once per landing.
/// </summary>
public enum FestiveMode
{
    /// <summary>
    /// Always the normal scene.
    /// </summary>
    Never,

    /// <summary>
    /// Only in December: every landing if DecemberAlwaysFestive is on, otherwise with the
    /// FestiveChance.
    /// </summary>
    DecemberOnly,

    /// <summary>
    /// Each landing uses the festive scene with the FestiveChance; with DecemberAlwaysFestive
    /// every landing in December does.
    /// </summary>
    Random,

    /// <summary>
    /// Always the festive scene.
    /// </summary>
    Always
}

/// <summary>
/// WinterLodge rolls between WinterLodgeFestiveScene and WinterLodgeScene once per landing through
/// DawnLib spawn weight providers on both of the moon's scenes.
///
/// When the festive scene is loaded, the affected enemy and scrap weights of the moon's level are
/// scaled up or added, and the saved values are put back when the festive scene is unloaded.
/// </summary>
internal static class FestiveScene
{
    internal const string NormalSceneName = "WinterLodgeScene";
    internal const string FestiveSceneName = "WinterLodgeFestiveScene";

    /// <summary>
    /// The sum of both scenes' weights; a million gives the festive chance a fine resolution.
    /// </summary>
    private const int Scale = 1000000;

    /// <summary>
    /// The entries are bound in Init and read through Value at each roll and spawn, so the
    /// providers and patches use the current settings rather than copies.
    /// </summary>
    private static ConfigEntry<FestiveMode> mode = null!;
    private static ConfigEntry<int> chance = null!;
    private static ConfigEntry<bool> decemberAlways = null!;
    private static ConfigEntry<bool> spawnWeights = null!;

    /// <summary>
    /// Festive enemy weights as (normal, festive) pairs, keyed by EnemyType name. The current
    /// weight is scaled by festive / normal.
    /// </summary>
    private static readonly Dictionary<string, (int normal, int festive)> FestiveEnemies =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["Nutcracker"] = (100, 250)
        };

    /// <summary>
    /// Festive scrap weights as (normal, festive) pairs, keyed by item name. Each item's current
    /// weight is scaled, so values the moon or other mods already changed carry over.
    /// </summary>
    private static readonly Dictionary<string, (int normal, int festive)> FestiveScrap =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["GiftBox"] = (57, 200),
            ["TragedyMask"] = (5, 35),
            ["7Ball"] = (18, 20),
            ["Airhorn"] = (17, 20),
            ["Bell"] = (20, 25),
            ["Candy"] = (63, 40),
            ["CashRegister"] = (6, 10),
            ["Clock"] = (28, 30),
            ["ClownHorn"] = (21, 25),
            ["ComedyMask"] = (26, 20),
            ["Dentures"] = (8, 10),
            ["EggBeater"] = (40, 30),
            ["FancyCup"] = (17, 20),
            ["FancyLamp"] = (13, 20),
            ["FancyPainting"] = (7, 10),
            ["FlashLaserPointer"] = (8, 5),
            ["Flask"] = (38, 30),
            ["GoldBar"] = (2, 5),
            ["MagnifyingGlass"] = (37, 40),
            ["Mug"] = (39, 40),
            ["PerfumeBottle"] = (15, 20),
            ["Phone"] = (18, 20),
            ["PillBottle"] = (20, 15),
            ["PlasticCup"] = (22, 15),
            ["Remote"] = (24, 20),
            ["RobotToy"] = (30, 40),
            ["TeaKettle"] = (41, 40),
            ["ToiletPaperRolls"] = (7, 10),
            ["Toothpaste"] = (13, 10),
            ["ToyCube"] = (35, 30),
            ["ToyTrain"] = (31, 40),
            ["WhoopieCushion"] = (8, 5)
        };

    /// <summary>
    /// Scrap that festive landings give a fixed weight when the level has it at 0 or lacks it.
    /// Other landings keep their own weights.
    /// </summary>
    private static readonly Dictionary<string, int> FestiveExtraScrap =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["SodaCanRed"] = 45,
            ["Brush"] = 15
        };

    /// <summary>
    /// Weights saved before the festive values were written, keyed by the rarity entry. The
    /// dictionaries are cleared when the festive scene is unloaded, which puts the values back.
    /// </summary>
    private static readonly Dictionary<SpawnableEnemyWithRarity, int> savedEnemies = [];
    private static readonly Dictionary<SpawnableItemWithRarity, int> savedScrap = [];

    /// <summary>
    /// The values WinterLodge wrote. A weight that no longer matches one of these was changed
    /// afterwards (by another mod) and is taken as the new base, so the festive values apply on
    /// top of it and that later value is put back rather than the saved one.
    /// </summary>
    private static readonly Dictionary<object, int> written = [];

    /// <summary>
    /// Holds the frame of the last logged roll. The value -1 lets the first roll log, because
    /// frameCount is never negative.
    /// </summary>
    private static int lastRollFrame = -1;

    /// <summary>
    /// The weight of one scene for a landing: the festive scene gets the festive weight, the
    /// normal scene the rest of <see cref="Scale"/>.
    /// </summary>
    private sealed class SceneWeight : IContextualProvider<int?, DawnMoonInfo, SpawnWeightContext>
    {
        /// <summary>
        /// Decides which share this provider returns: the festive weight, or the rest of Scale.
        /// </summary>
        private readonly bool festive;

        internal SceneWeight(bool festive) => this.festive = festive;

        public int? Provide(DawnMoonInfo info, SpawnWeightContext ctx)
        {
            // Each scene's provider reads the date and settings itself and gets the same festive
            // weight. Example: at 25%, the festive scene returns 250000 and the normal scene
            // 750000.
            DateTime now = DateTime.Now;
            int festiveWeight = FestiveWeight(mode.Value, chance.Value, decemberAlways.Value, now);
            LogRoll(now, festiveWeight);
            return festive ? festiveWeight : Scale - festiveWeight;
        }
    }

    /// <summary>
    /// Binds the festive settings, hooks the moon's scenes once DawnLib's moon registry is frozen
    /// and applies the spawn patches.
    /// </summary>
    internal static void Init(ConfigFile config, Harmony harmony)
    {
        // The settings are bound before the scenes are hooked, because HookScenes logs them and
        // the providers read them on every roll.
        mode = config.Bind("Festive", "Mode", FestiveMode.Random,
            "When WinterLodge can land on the festive scene (lights, more gifts and Nutcrackers). "
            + "Never, Random (FestiveChance outside December), DecemberOnly (only in December) or "
            + "Always. Only the host's settings count.");
        chance = config.Bind("Festive", "FestiveChance", 25,
            new ConfigDescription(
                "Chance in percent that a landing uses the festive scene, for Random and "
                + "DecemberOnly.",
                new AcceptableValueRange<int>(0, 100)));
        spawnWeights = config.Bind("Festive", "FestiveSpawnWeights", true,
            "On festive landings, scale the Nutcracker and scrap weights to the festive ones "
            + "(more Nutcrackers and gifts). This multiplies the current weights, so values set by "
            + "other mods or configs are multiplied too (for example a Nutcracker weight of 40 "
            + "becomes 100). Off: festive landings use the same enemies and scrap as normal ones, "
            + "for example when another mod manages all weights.");
        decemberAlways = config.Bind("Festive", "DecemberAlwaysFestive", true,
            "With Random or DecemberOnly, every landing in December (by the host's clock) uses the "
            + "festive scene. Off: FestiveChance applies in December too.");

        // Hooks at once if the moon registry is already frozen, otherwise on its freeze event, so
        // the hooking happens whether Init runs before or after the freeze.
        if (LethalContent.Moons.IsFrozen)
            HookScenes();
        else
            LethalContent.Moons.OnFreeze += HookScenes;
        // The loaded handler only logs. The unloaded handler is the one that restores the weights.
        SceneManager.sceneLoaded += OnSceneLoaded;
        SceneManager.sceneUnloaded += OnSceneUnloaded;
        // Applies the enemy and scrap prefixes. Each of them acts only through FestiveLoaded.
        harmony.PatchAll(typeof(SpawnPatches));
        // Keeps the moon level's scene name in step with the scene that is loading.
        harmony.Patch(AccessTools.Method(typeof(SceneManager), "Internal_SceneLoaded"),
            prefix: new HarmonyMethod(typeof(FestiveScene), nameof(MatchLevelToLoadedScene)) { priority = Priority.First });
    }

    /// <summary>
    /// The festive scene's share of <see cref="Scale"/>. Dates are the host's clock.
    /// </summary>
    internal static int FestiveWeight(FestiveMode festiveMode, int festiveChance, bool decemberAlwaysFestive,
        DateTime now)
    {
        // Example: a chance of 25 gives 25 * 1000000 / 100 = 250000. The clamp keeps the result
        // within 0..Scale, and 100 * Scale still fits in an int.
        int festive = Math.Clamp(festiveChance, 0, 100) * Scale / 100;
        bool december = now.Month == 12;
        // The arms are tried in order. DecemberOnly gives 0 outside December. Random falls to the
        // last two arms, which give the full Scale in December only when DecemberAlwaysFestive is
        // on.
        return festiveMode switch
        {
            FestiveMode.Never => 0,
            FestiveMode.Always => Scale,
            FestiveMode.DecemberOnly when december => decemberAlwaysFestive ? Scale : festive,
            FestiveMode.DecemberOnly => 0,
            _ when december && decemberAlwaysFestive => Scale,
            _ => festive
        };
    }

    /// <summary>
    /// Finds the moon with the festive scene and replaces the weight tables of its scenes with
    /// <see cref="SceneWeight"/>s.
    /// </summary>
    private static void HookScenes()
    {
        // Takes the first moon whose scene list includes the festive scene name.
        DawnMoonInfo? moon = LethalContent.Moons.Values.FirstOrDefault(
            m => m.Scenes.Any(s => s.SceneName == FestiveSceneName));
        if (moon == null)
        {
            Plugin.Logger.LogWarning("No moon with " + FestiveSceneName + " found; the [Festive] "
                + "settings do nothing.");
            return;
        }
        // Both the spawn patches and the scene-name prefix compare against this level. If no moon
        // is found it stays null, and both do nothing.
        moonLevel = moon.Level;
        PropertyInfo weight = AccessTools.Property(typeof(CustomMoonSceneInfo), "Weight")!;
        // Only scenes of type CustomMoonSceneInfo get a new table. Any other scenes keep their own
        // weights.
        foreach (CustomMoonSceneInfo scene in moon.Scenes.OfType<CustomMoonSceneInfo>())
        {
            // Each scene gets its own table holding only a global provider. The festive scene's
            // provider returns the festive share, and every other scene's provider returns the
            // rest.
            bool isFestive = scene.SceneName == FestiveSceneName;
            ProviderTable<int?, DawnMoonInfo, SpawnWeightContext> table =
                new WeightTableBuilder<DawnMoonInfo, SpawnWeightContext>()
                    .SetGlobalWeight(new SceneWeight(isFestive))
                    .Build();
            weight.SetValue(scene, table);
        }
        Plugin.Logger.LogInfo($"Festive scene: {mode.Value}, {chance.Value}%, "
            + $"December always festive: {decemberAlways.Value} ({moon.Level.PlanetName})");
    }

    /// <summary>
    /// One line per roll, throttled to one per frame, since both scenes' weights roll.
    /// </summary>
    private static void LogRoll(DateTime now, int festiveWeight)
    {
        // Both scenes' providers can call in the same frame, and only the first call in that frame
        // logs.
        if (Time.frameCount == lastRollFrame)
            return;
        lastRollFrame = Time.frameCount;
        Plugin.Logger.LogInfo("[Festive] Rolling the scene: "
            + $"Mode={mode.Value}, FestiveChance={chance.Value}%, "
            + $"DecemberAlwaysFestive={decemberAlways.Value}, "
            + $"host date {now:yyyy-MM-dd} (December: {now.Month == 12}) -> "
            + $"festive {festiveWeight * 100.0 / Scale:0.##}%, "
            + $"normal {(Scale - festiveWeight) * 100.0 / Scale:0.##}%");
    }

    /// <summary>
    /// Logs which of the moon's scenes was landed on.
    /// </summary>
    private static void OnSceneLoaded(Scene scene, LoadSceneMode loadMode)
    {
        if (scene.name == FestiveSceneName || scene.name == NormalSceneName)
            Plugin.Logger.LogInfo($"[Festive] Landed on {scene.name} "
                + $"({(scene.name == FestiveSceneName ? "festive" : "normal")})");
    }

    /// <summary>
    /// The moon's level, found when the scenes are hooked.
    /// </summary>
    private static SelectableLevel? moonLevel;

    /// <summary>
    /// Scales a current weight by one pair's festive / normal ratio. A pair without a normal
    /// weight gives its festive weight as it is.
    /// </summary>
    private static int Scaled(int current, (int normal, int festive) weights) =>
        weights.normal > 0
            ? (int)Math.Round(current * (double)weights.festive / weights.normal)
            : weights.festive;

    /// <summary>
    /// The weight to scale, saving the current one the first time it is read. A weight that no
    /// longer matches what WinterLodge last wrote was changed afterwards and is taken as the new
    /// base instead.
    /// </summary>
    private static int BaseWeight<T>(Dictionary<T, int> saved, T entry, int current) where T : class
    {
        // The first read during a festive landing saves the level's current weight as the value to
        // put back.
        if (!saved.TryGetValue(entry, out int normal))
        {
            saved[entry] = current;
            return current;
        }
        // When the current weight still equals what was written, the saved base is reused, so
        // repeated calls in one landing don't compound. Example: a Nutcracker weight of 40 becomes
        // 100 and stays 100 on the next refresh. If another mod has since set it to 60, then 60
        // becomes the base and the value to restore, giving 150.
        if (!written.TryGetValue(entry, out int festive) || festive != current)
            return saved[entry] = current;
        return normal;
    }

    [HarmonyPatch]
    private static class SpawnPatches
    {
        /// <summary>
        /// Scales the festive enemies' weights on the moon's level before the enemy lists are
        /// refreshed, after other mods' prefixes.
        /// </summary>
        [HarmonyPatch(typeof(RoundManager), nameof(RoundManager.RefreshEnemiesList))]
        [HarmonyPrefix]
        [HarmonyPriority(Priority.Last)]
        private static void UseFestiveEnemies(RoundManager __instance)
        {
            // The patch changes nothing when festive weights are off, when the spawn level is not
            // the moon's, or when the festive scene is not loaded.
            if (!FestiveLoaded(__instance))
                return;
            foreach (SpawnableEnemyWithRarity spawnable in __instance.currentLevel.Enemies)
            {
                // Entries with no enemy type, or whose name is not in the table, keep their
                // weight.
                if (spawnable.enemyType == null ||
                    !FestiveEnemies.TryGetValue(spawnable.enemyType.name, out (int normal, int festive) weights))
                    continue;
                // Example: a base of 40 with the (100, 250) pair gives round(40 * 250 / 100) =
                // 100.
                int festiveWeight = Scaled(BaseWeight(savedEnemies, spawnable, spawnable.rarity), weights);
                Plugin.Logger.LogInfo($"[Festive] Enemy {spawnable.enemyType.name}: {savedEnemies[spawnable]} -> {festiveWeight}");
                // The value is recorded in written so that the next call can tell its own value
                // from a later change.
                spawnable.rarity = written[spawnable] = festiveWeight;
            }
        }

        /// <summary>
        /// Scales the festive scrap weights on the moon's level and adds the extra scrap before
        /// scrap is spawned, after other mods' prefixes.
        /// </summary>
        [HarmonyPatch(typeof(RoundManager), nameof(RoundManager.SpawnScrapInLevel))]
        [HarmonyPrefix]
        [HarmonyPriority(Priority.Last)]
        private static void UseFestiveScrap(RoundManager __instance)
        {
            if (!FestiveLoaded(__instance))
                return;
            // This is the level's own list, so entries added below stay on the level after the
            // spawn.
            List<SpawnableItemWithRarity> scrap = __instance.currentLevel.spawnableScrap;
            int scaled = 0;
            foreach (SpawnableItemWithRarity spawnable in scrap)
            {
                if (spawnable.spawnableItem == null ||
                    !FestiveScrap.TryGetValue(spawnable.spawnableItem.name, out (int normal, int festive) weights))
                    continue;
                // Example: Candy with a base of 63 gives 40, and with a base of 10 gives round(10
                // * 40 / 63) = round(6.35) = 6.
                int festiveWeight = Scaled(BaseWeight(savedScrap, spawnable, spawnable.rarity), weights);
                if (string.Equals(spawnable.spawnableItem.name, "GiftBox", StringComparison.OrdinalIgnoreCase))
                    Plugin.Logger.LogInfo($"[Festive] Scrap GiftBox: {savedScrap[spawnable]} -> {festiveWeight}");
                spawnable.rarity = written[spawnable] = festiveWeight;
                scaled++;
            }
            // Each extra item is looked up first in the level's scrap list and then in the game's
            // full item list. An item found in neither is skipped.
            foreach (KeyValuePair<string, int> extra in FestiveExtraScrap)
            {
                SpawnableItemWithRarity? spawnable = scrap.FirstOrDefault(
                    s => s.spawnableItem != null && string.Equals(s.spawnableItem.name, extra.Key, StringComparison.OrdinalIgnoreCase));
                if (spawnable == null)
                {
                    Item? item = StartOfRound.Instance.allItemsList.itemsList.FirstOrDefault(
                        i => i != null && string.Equals(i.name, extra.Key, StringComparison.OrdinalIgnoreCase));
                    if (item == null)
                        continue;
                    // The new entry starts at weight 0, so the zero check below gives it the extra
                    // weight. On unload its saved 0 is put back, and the entry stays in the list.
                    spawnable = new SpawnableItemWithRarity(item, 0);
                    scrap.Add(spawnable);
                }
                // Only an item at weight 0 gets the extra weight; anything above it is left alone.
                if (BaseWeight(savedScrap, spawnable, spawnable.rarity) != 0)
                    continue;
                // Example: a missing SodaCanRed is added and gets 45. On a later call in the same
                // landing the written 45 is recognised and the saved base of 0 is used again.
                spawnable.rarity = written[spawnable] = extra.Value;
                scaled++;
            }
            // The count covers both the scaled items and the extra items that were given a weight.
            Plugin.Logger.LogInfo($"[Festive] Festive scrap weights on {scaled} items");
        }
    }

    /// <summary>
    /// True when the festive scene is the loaded one and the moon's level is the spawn level
    /// (another mod can make a client load the festive scene while spawning with another moon's
    /// level).
    /// </summary>
    private static bool FestiveLoaded(RoundManager roundManager) =>
        spawnWeights.Value
        && moonLevel != null
        && roundManager.currentLevel == moonLevel
        && SceneManager.GetSceneByName(FestiveSceneName).isLoaded;

    /// <summary>
    /// Keeps the moon level's scene name in step with the moon scene about to load.
    /// </summary>
    private static void MatchLevelToLoadedScene(Scene scene)
    {
        // Scenes that are not one of the moon's two leave the level alone.
        if (scene.name != FestiveSceneName && scene.name != NormalSceneName)
            return;
        SelectableLevel? level = StartOfRound.Instance != null ? StartOfRound.Instance.currentLevel : null;
        // Only the moon's own level is renamed, and only when its sceneName differs from the scene
        // that is loading.
        if (level == null || level != moonLevel || level.sceneName == scene.name)
            return;
        Plugin.Logger.LogInfo($"[Festive] Level scene name {level.sceneName} -> {scene.name}");
        level.sceneName = scene.name;
    }

    /// <summary>
    /// Puts the saved enemy and scrap weights back when the festive scene is unloaded, and forgets
    /// the saved and written ones.
    /// </summary>
    private static void OnSceneUnloaded(Scene scene)
    {
        // Only the festive scene's unload restores anything, because the patches write only while
        // that scene is loaded.
        if (scene.name != FestiveSceneName)
            return;
        // Each saved value is the last base, either the original or a later change that was taken
        // as the new base.
        foreach (KeyValuePair<SpawnableEnemyWithRarity, int> entry in savedEnemies)
            entry.Key.rarity = entry.Value;
        foreach (KeyValuePair<SpawnableItemWithRarity, int> entry in savedScrap)
            entry.Key.rarity = entry.Value;
        Plugin.Logger.LogInfo($"[Festive] Festive scene unloaded, put back {savedEnemies.Count} enemy and {savedScrap.Count} scrap weights");
        // After clearing, the next festive landing saves fresh bases from whatever the level holds
        // then.
        savedEnemies.Clear();
        savedScrap.Clear();
        written.Clear();
    }
}
