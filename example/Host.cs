/*
 * The host's part, in place of the game: it creates the round, registers the moon with DawnLib,
 * loads the plug-in as BepInEx does and freezes the moon registry. A landing sets the round's
 * level, rolls the moon's scene through DawnLib, loads it and spawns; a take-off unloads it. The
 * example's start and the tests both go through it.
 */
using System.Linq;
using Dawn;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.SceneManagement;
using WeatherRegistry;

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
    /// <summary>A level of another moon, for what the plug-in leaves alone.</summary>
    public static SelectableLevel OtherLevel { get; } = new() { sceneName = "OtherScene", PlanetName = "Other" };
    /// <summary>WeatherRegistry's weathers, each with a weight of its own; Snowy is a registered, not a vanilla, type.</summary>
    public static Weather[] Weathers { get; } =
    [
        new("None", LevelWeatherType.None, 100), new("Snowy", (LevelWeatherType)6, 30),
        new("Eclipsed", LevelWeatherType.Eclipsed, 20), new("Foggy", LevelWeatherType.Foggy, 40),
        new("Rainy", LevelWeatherType.Rainy, 70)
    ];
    public static Plugin? Plugin { get; private set; }
    public static PlayerControllerB Player { get; private set; } = null!;
    /// <summary>The loaded scene's objects sit under this root.</summary>
    public static GameObject? Root { get; private set; }
    /// <summary>The snowfall effect, its child system, and a particle system of something else.</summary>
    public static ParticleSystem[] ParticleSystems { get; private set; } = [];
    /// <summary>The bulb materials of the festive scene's garland.</summary>
    public static Material[] Bulbs { get; } = [new() { name = "Red" }, new() { name = "Green" }, new() { name = "Blue" }];
    /// <summary>The festive scene's garland, null on the normal scene.</summary>
    public static GarlandColorCycle? Garland { get; private set; }
    /// <summary>The moon's pond, a 10 m square of water at height 0 from (20, 20) to (30, 30).</summary>
    public static WaterSound? Pond { get; private set; }
    /// <summary>A Medium enemy outside, that walks into the pond.</summary>
    public static EnemyAI? Enemy { get; private set; }
    /// <summary>The runs of the pond's square: rows z 0 to 9, each from x 0 to 9.</summary>
    public static readonly int[] Square = [.. Enumerable.Range(0, 10).SelectMany(z => new[] { z, 0, 9 })];
    /// <summary>Seconds per frame that the host runs.</summary>
    public const float Frame = 0.1f;
    /// <summary>The scene of the current landing, null between landings.</summary>
    public static string? Scene { get; private set; }

    /// <summary>Starts the game's side once per process: Harmony's patches are process-wide.</summary>
    public static Plugin Start()
    {
        if (Plugin != null) return Plugin;
        StartOfRound.Instance = new StartOfRound();
        StartOfRound.Instance.allItemsList.itemsList = [.. Level.spawnableScrap.Select(s => s.spawnableItem!),
            new Item { name = "SodaCanRed" }];
        StartOfRound.Instance.footstepSurfaces = [new() { surfaceTag = "Gravel" }, new() { surfaceTag = "Snow" },
            new() { surfaceTag = "Rock" }];
        StartOfRound.Instance.shipInnerRoomBounds = new GameObject("ShipInnerRoom").AddComponent<Collider>();
        Player = new GameObject("Player").AddComponent<PlayerControllerB>();
        GameObject camera = new("PlayerCamera");
        camera.transform.parent = Player.transform;
        Player.gameplayCamera = camera.AddComponent<Camera>();
        StartOfRound.Instance.audioListener = camera.AddComponent<AudioListener>();
        StartOfRound.Instance.allPlayerScripts = [Player];
        GameNetworkManager.Instance = new GameNetworkManager { localPlayerController = Player };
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
        Root = new GameObject(Scene);
        BuildTerrain();
        BuildSnow();
        Garland = Scene == FestiveScene ? BuildGarland() : null;
        Pond = BuildPond(new Vector3(20f, 0f, 20f), Square);
        Enemy = AddEnemy(EnemySize.Medium);
        RoundManager.Instance.RefreshEnemiesList();
        RoundManager.Instance.SpawnScrapInLevel();
        return Scene;
    }

    public static void TakeOff()
    {
        if (Scene != null) SceneManager.UnloadScene(Scene);
        Root?.SetActive(false);
        RoundManager.Instance!.SpawnedEnemies.Clear();
        Terrain.activeTerrain = null;
        Scene = null;
    }

    /// <summary>
    /// A 300 m terrain at the origin with the layers Snow, RockCliff and DirtPath, each strongest
    /// in its own third along x.
    /// </summary>
    private static void BuildTerrain()
    {
        GameObject terrain = new("Terrain");
        terrain.transform.parent = Root!.transform;
        Terrain.activeTerrain = terrain.AddComponent<Terrain>();
        Terrain.activeTerrain.terrainData = new TerrainData
        {
            terrainLayers = [new() { name = "Snow" }, new() { name = "RockCliff" }, new() { name = "DirtPath" }],
            size = new Vector3(300f, 50f, 300f)
        };
        float[,,] alphas = new float[3, 3, 3];
        for (int z = 0; z < 3; z++)
            for (int x = 0; x < 3; x++)
                for (int layer = 0; layer < 3; layer++)
                    alphas[z, x, layer] = layer == x ? 0.7f : 0.15f;
        StartOfRound.Instance!.currentTerrainAlphaMaps = alphas;
    }

    private static ParticleSystem Particles(string name, Transform parent)
    {
        GameObject particles = new(name);
        particles.transform.parent = parent;
        return particles.AddComponent<ParticleSystem>();
    }

    /// <summary>
    /// The snowfall as the weather puts it in the scene: SnowyWeatherEffect(Clone) with a child
    /// system whose trigger already holds a collider; and a fireplace's sparks with a trigger of
    /// their own.
    /// </summary>
    private static void BuildSnow()
    {
        ParticleSystem snow = Particles("SnowyWeatherEffect(Clone)", Root!.transform);
        ParticleSystem flakes = Particles("Flakes", snow.transform);
        ParticleSystem.TriggerModule flakesTrigger = flakes.trigger;
        flakesTrigger.AddCollider(new GameObject("Ground").AddComponent<Collider>());
        ParticleSystem sparks = Particles("FireplaceSparks", Root.transform);
        ParticleSystem.TriggerModule sparksTrigger = sparks.trigger;
        sparksTrigger.enabled = true;
        sparksTrigger.AddCollider(new GameObject("Hearth").AddComponent<Collider>());
        sparksTrigger.enter = ParticleSystemOverlapAction.Callback;
        ParticleSystems = [snow, flakes, sparks];
    }

    /// <summary>A system's trigger: enabled, its colliders, and its enter, inside, outside and exit actions.</summary>
    public static string Trigger(ParticleSystem system)
    {
        ParticleSystem.TriggerModule trigger = system.trigger;
        string colliders = string.Join(" ", Enumerable.Range(0, trigger.colliderCount).Select(i => trigger.GetCollider(i).name));
        return $"{system.name}: enabled {trigger.enabled}, colliders [{colliders}], enter {trigger.enter}, "
            + $"inside {trigger.inside}, outside {trigger.outside}, exit {trigger.exit}";
    }

    /// <summary>
    /// A garland cycling Red, Green and Blue every 1.5 s, with light colours for the first two,
    /// over bulbs on Red and on Blue, each with a light, and bulbs on Gold outside the pattern.
    /// </summary>
    private static GarlandColorCycle BuildGarland()
    {
        GameObject garland = new("Garland", active: false);
        garland.transform.parent = Root!.transform;
        GarlandColorCycle cycle = garland.AddComponent<GarlandColorCycle>();
        cycle.materials = Bulbs;
        cycle.lightColors = [new Color(1f, 0f, 0f), new Color(0f, 1f, 0f)];
        cycle.interval = 1.5f;
        foreach ((string name, Material material) in new[] { ("BulbsA", Bulbs[0]), ("BulbsB", Bulbs[2]), ("BulbsC", new Material { name = "Gold" }) })
        {
            GameObject bulbs = new(name);
            bulbs.transform.parent = garland.transform;
            bulbs.AddComponent<Renderer>().sharedMaterial = material;
            GameObject light = new(name + "Light");
            light.transform.parent = bulbs.transform;
            light.AddComponent<Light>().color = new Color(1f, 1f, 1f);
        }
        garland.SetActive(true);
        return cycle;
    }

    /// <summary>Each bulb child's material and its light's colour.</summary>
    public static string GarlandState() => Garland == null ? "" : string.Join(", ",
        Garland.transform.Cast<Transform>().Select(bulbs =>
        {
            Color c = bulbs.GetComponentsInChildren<Light>(true)[0].color;
            return $"{bulbs.name} {bulbs.GetComponent<Renderer>()!.sharedMaterial!.name} light ({c.r:0.#}, {c.g:0.#}, {c.b:0.#})";
        }));

    /// <summary>
    /// A pond in the scene at the point, painted by runs of (z, first x, last x) cells of 1 m, with
    /// a looping shore source heard to 40 m and a voice of the given number of copies. Its fields
    /// are filled before it is made active, as a scene holds them, so its Awake sees them.
    /// </summary>
    public static WaterSound BuildPond(Vector3 at, int[] runs, int voices = 4)
    {
        GameObject pond = new("Pond", active: false);
        pond.transform.parent = Root!.transform;
        pond.transform.position = at;
        WaterSound water = pond.AddComponent<WaterSound>();
        water.runs = runs;
        water.voices = voices;
        water.shore = Source("Shore", pond.transform, Clip("ShoreLoop", 8f));
        water.shore.loop = true;
        water.shore.maxDistance = 40f;
        water.voice = Source("Voice", pond.transform, null);
        water.voice.maxDistance = 30f;
        water.smallSplashes = [Clip("SmallSplash", 1f)];
        water.bigSplashes = [Clip("BigSplash", 1.5f)];
        water.wading = [Clip("Wading", 1f)];
        water.headUnder = [Clip("HeadUnder", 1f)];
        water.headUp = [Clip("HeadUp", 1f)];
        pond.SetActive(true);
        return water;
    }

    private static AudioClip Clip(string name, float length) => new() { name = name, length = length };

    private static AudioSource Source(string name, Transform parent, AudioClip? clip)
    {
        GameObject source = new(name);
        source.transform.parent = parent;
        AudioSource audio = source.AddComponent<AudioSource>();
        audio.clip = clip;
        return audio;
    }

    /// <summary>An enemy of the size outside, spawned by the round, at the pond's north bank.</summary>
    public static EnemyAI AddEnemy(EnemySize? size)
    {
        GameObject enemy = new("Enemy");
        enemy.transform.parent = Root!.transform;
        enemy.transform.position = new Vector3(27f, 0f, 33f);
        EnemyAI ai = enemy.AddComponent<EnemyAI>();
        ai.isOutside = true;
        ai.enemyType = size == null ? null : new EnemyType { name = size + "Enemy", EnemySize = size.Value };
        RoundManager.Instance!.SpawnedEnemies.Add(ai);
        return ai;
    }

    /// <summary>Puts the player's feet at the point, with its camera (the listener) the height above them.</summary>
    public static void PlacePlayer(Vector3 feet, float camera = 1.7f)
    {
        Player.transform.position = feet;
        Player.gameplayCamera!.transform.position = feet + new Vector3(0f, camera, 0f);
    }

    /// <summary>
    /// Moves the waders to where they are at the level time: the player walks east at 2 m/s from
    /// the bank at x = 14 into the pond (at t = 3 s) up to x = 24, ducks its head below the
    /// surface from 5.5 s to 6.5 s; the enemy walks south at 2 m/s from z = 33 into the pond (at
    /// t = 1.5 s) up to z = 26.
    /// </summary>
    public static void MoveWaders()
    {
        float t = Time.timeSinceLevelLoad;
        PlacePlayer(new Vector3(System.Math.Min(14f + 2f * t, 24f), 0f, 25f), t >= 5.5f && t < 6.5f ? -0.5f : 1.7f);
        Enemy!.transform.position = new Vector3(27f, 0f, System.Math.Max(33f - 2f * t, 26f));
    }

    /// <summary>Runs frames of <see cref="Frame"/> seconds for about that long, calling back after each.</summary>
    public static void Run(float seconds, System.Action? afterFrame = null)
    {
        for (int i = 0; i < System.Math.Round(seconds / Frame); i++)
        {
            Time.RunFrame(Frame);
            afterFrame?.Invoke();
        }
    }

    /// <summary>The footstep surface that the game asks for with the player standing on the terrain at (x, z).</summary>
    public static string Footstep(float x, float z)
    {
        Player.transform.position = Player.hit.point = new Vector3(x, 0f, z);
        Player.standingOnTerrain = true;
        Player.GetCurrentMaterialStandingOn(false);
        return StartOfRound.Instance!.footstepSurfaces[Player.currentFootstepSurfaceIndex].surfaceTag;
    }

    /// <summary>Each weather's weight and its origin on the level, as WeatherRegistry asks for them.</summary>
    public static string WeatherWeights(SelectableLevel level) => string.Join(", ", Weathers.Select(w =>
    {
        (int weight, Enums.WeatherWeightType origin) = w.GetWeightWithOrigin(level);
        return $"{w.Name} {weight} ({origin})";
    }));

    /// <summary>The level's enemy and scrap weights, as "name weight" pairs.</summary>
    public static string Weights() => string.Join(", ",
        Level.Enemies.Select(e => $"{e.enemyType!.name} {e.rarity}")
            .Concat(Level.spawnableScrap.Select(s => $"{s.spawnableItem!.name} {s.rarity}")));
}
