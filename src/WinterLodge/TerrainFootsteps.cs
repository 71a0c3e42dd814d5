/*
 * Replaces the footstep surface the game picks for a player standing on terrain in either
 * WinterLodge scene. It uses the strongest painted layer under the hit point. The map from layer
 * to surface is built by name from the terrain's layers and the game's surface list. It is rebuilt
 * only when the active TerrainData object changes.
 */
using System;
using System.Collections.Generic;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace WinterLodge;

/// <summary>
/// Surface footsteps in the moon's scenes. On the terrain, footsteps follow the painted layer
/// under the foot: snow by default, gravel on paths and dirt, rock on stone and concrete.
/// </summary>
[HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.GetCurrentMaterialStandingOn))]
internal static class TerrainFootsteps
{
    private static readonly HashSet<string> Scenes = [FestiveScene.NormalSceneName, FestiveScene.FestiveSceneName];

    /// <summary>
    /// Footstep surface indices per terrain layer, in TerrainData.terrainLayers order, mapped
    /// from the Snow/Rock/Gravel entries in StartOfRound.footstepSurfaces.
    /// </summary>
    private static int[] layerSurfaces = [];

    /// <summary>
    /// Holds the TerrainData that layerSurfaces was built for. The map is rebuilt when this
    /// reference changes.
    /// </summary>
    private static TerrainData? cachedFor;

    /// <summary>
    /// Maps layers by name; layers with no known name, or whose surface is missing, use snow.
    /// </summary>
    private static int[] MapLayers(TerrainData data, FootstepSurface[] surfaces)
    {
        int snow = Find(surfaces, "Snow"), rock = Find(surfaces, "Rock"), gravel = Find(surfaces, "Gravel");
        TerrainLayer?[] layers = data.terrainLayers;
        int[] result = new int[layers.Length];
        for (int i = 0; i < layers.Length; i++)
        {
            TerrainLayer? layer = layers[i];
            string name = layer != null ? layer.name.ToLowerInvariant() : "";
            // The checks run in order, so a name like "snowrock" counts as snow and "rockpath"
            // counts as gravel.
            result[i] = name.StartsWith("snow") ? snow
                : name.Contains("gravel") || name.Contains("dirt") || name.Contains("path") ? gravel
                : name.Contains("rock") || name.Contains("cement") || name.Contains("stone") || name.Contains("concrete") ? rock
                : snow;
            // A missing Gravel or Rock surface falls back to snow. If snow is missing too, the
            // entry stays -1 and the postfix leaves the game's choice in place.
            if (result[i] < 0)
                result[i] = snow;
            Plugin.Logger.LogDebug($"Terrain layer {i} ({name}) uses footstep surface {result[i]}");
        }
        return result;
    }

    private static int Find(FootstepSurface[] surfaces, string tag)
    {
        for (int i = 0; i < surfaces.Length; i++)
            if (surfaces[i] != null && surfaces[i].surfaceTag == tag)
                return i;
        return -1;
    }

    [HarmonyPostfix]
    private static void UseTerrainLayer(PlayerControllerB __instance, bool checkStandingOnTerrain)
    {
        StartOfRound start = StartOfRound.Instance;
        // The postfix acts only on calls that don't themselves check terrain, and only while the
        // player stands on terrain in one of the WinterLodge scenes.
        if (checkStandingOnTerrain || !__instance.standingOnTerrain
            || start == null || start.currentLevel == null || !Scenes.Contains(start.currentLevel.sceneName))
            return;
        Terrain terrain = Terrain.activeTerrain;
        float[,,] alphas = start.currentTerrainAlphaMaps;
        if (terrain == null || terrain.terrainData == null || alphas == null)
            return;
        TerrainData data = terrain.terrainData;
        if (!ReferenceEquals(cachedFor, data))
        {
            layerSurfaces = MapLayers(data, start.footstepSurfaces);
            cachedFor = data;
        }
        Vector3 position = __instance.hit.point - terrain.transform.position;
        // Alpha maps are indexed [z, x, layer]. Example: on a 500-unit terrain with 512 alpha
        // columns, x = 250 maps to column 256. The clamp keeps hits at the edge inside the map.
        int x = Mathf.Clamp((int)(position.x / data.size.x * alphas.GetLength(1)), 0, alphas.GetLength(1) - 1);
        int z = Mathf.Clamp((int)(position.z / data.size.z * alphas.GetLength(0)), 0, alphas.GetLength(0) - 1);
        int layer = 0;
        // Starting below zero lets layer 0 win when every weight is 0. On a tie, the lower index
        // is kept.
        float strength = -1;
        for (int i = 0; i < alphas.GetLength(2) && i < layerSurfaces.Length; i++)
            if (alphas[z, x, i] > strength)
            {
                strength = alphas[z, x, i];
                layer = i;
            }
        if (layer < layerSurfaces.Length && layerSurfaces[layer] >= 0)
            __instance.currentFootstepSurfaceIndex = layerSurfaces[layer];
    }
}
