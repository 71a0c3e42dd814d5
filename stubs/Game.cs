/*
 * Stand-ins for the game's own classes, which are not on this machine. They hold the members that
 * the plug-in reads and writes; the host fills them. The game's spawning and footstep choice are
 * not rebuilt: the methods that the plug-in patches are only there to be patched.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public class StartOfRound
{
    public static StartOfRound? Instance;
    public SelectableLevel? currentLevel;
    public Collider? shipInnerRoomBounds;
    public FootstepSurface[] footstepSurfaces = [];
    /// <summary>Indexed [z, x, layer].</summary>
    public float[,,]? currentTerrainAlphaMaps;
    public AllItemsList allItemsList = new();
    public AudioListener? audioListener;
    public PlayerControllerB[] allPlayerScripts = [];
}

public class AllItemsList
{
    public List<Item> itemsList = [];
}

public class RoundManager
{
    public static RoundManager? Instance;
    public SelectableLevel? currentLevel;
    public List<EnemyAI> SpawnedEnemies = [];

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RefreshEnemiesList() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnScrapInLevel() { }
}

public class GameNetworkManager
{
    public static GameNetworkManager? Instance;
    public PlayerControllerB? localPlayerController;
}

public class SelectableLevel
{
    public string sceneName = "";
    public string PlanetName = "";
    public List<SpawnableEnemyWithRarity> Enemies = [];
    public List<SpawnableItemWithRarity> spawnableScrap = [];
}

public class SpawnableEnemyWithRarity
{
    public EnemyType? enemyType;
    public int rarity;
}

public enum EnemySize { Tiny, Medium, Giant }

public class EnemyType : Object
{
    public EnemySize EnemySize;
}

public class Item : Object { }

public class SpawnableItemWithRarity(Item spawnableItem, int rarity)
{
    public Item? spawnableItem = spawnableItem;
    public int rarity = rarity;
}

public class FootstepSurface
{
    public string surfaceTag = "";
}

public enum LevelWeatherType { None = -1, DustClouds, Rainy, Stormy, Foggy, Flooded, Eclipsed }

public class EnemyAI : MonoBehaviour
{
    public bool isEnemyDead;
    public bool isOutside;
    public EnemyType? enemyType;
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour
    {
        public bool isPlayerControlled = true;
        public bool isPlayerDead;
        public bool isInsideFactory;
        public bool isFallingFromJump;
        public bool isFallingNoJump;
        public float fallValue;
        public Camera? gameplayCamera;
        public bool standingOnTerrain;
        public RaycastHit hit;
        public int currentFootstepSurfaceIndex;

        /// <summary>The game's own choice of surface is not rebuilt: it keeps the index it has.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetCurrentMaterialStandingOn(bool checkStandingOnTerrain) { }
    }
}
