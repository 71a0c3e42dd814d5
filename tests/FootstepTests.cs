/*
 * Checks which footstep surface is picked on the lodge's terrain after a normal landing.
 * Host.Footstep gives the surface tag for a hit at an x and z, and Surfaces builds a one-cell
 * terrain to test layer names one at a time.
 */
using System;
using System.Linq;
using UnityEngine;
using WinterLodge.Example;
using Xunit;

namespace WinterLodge.Tests;

public class FootstepTests : IDisposable
{
    public FootstepTests() => Loaded.Land(FestiveMode.Never);

    public void Dispose() => Host.TakeOff();

    /// <summary>The surfaces chosen on a fresh 1 m terrain whose layers have these names, each strongest in turn.</summary>
    private static string[] Surfaces(params string[] layers)
    {
        Terrain.activeTerrain!.terrainData = new TerrainData
        {
            terrainLayers = [.. layers.Select(name => new TerrainLayer { name = name })],
            size = new Vector3(1f, 1f, 1f)
        };
        return [.. layers.Select((_, strongest) =>
        {
            // A fresh map for each layer with only that layer at full weight, so its name alone
            // decides the surface.
            StartOfRound.Instance!.currentTerrainAlphaMaps = new float[1, 1, layers.Length];
            StartOfRound.Instance.currentTerrainAlphaMaps[0, 0, strongest] = 1f;
            return Host.Footstep(0.5f, 0.5f);
        })];
    }

    [Fact]
    public void FootstepsFollowTheStrongestLayerUnderTheFoot() =>
        Assert.Equal(["Snow", "Rock", "Gravel"], new[] { Host.Footstep(50f, 150f), Host.Footstep(150f, 150f), Host.Footstep(250f, 150f) });

    [Fact]
    public void ANewTerrainDataIsMappedByLayerNamesInTheirOrderOfChecks() =>
        Assert.Equal(["Snow", "Gravel", "Rock", "Rock", "Snow"], Surfaces("snowrock", "rockpath", "Concrete", "stone", "moss"));

    [Fact]
    public void AMissingGravelOrRockSurfaceFallsBackToSnow()
    {
        FootstepSurface[] surfaces = StartOfRound.Instance!.footstepSurfaces;
        // With only Snow left, neither Gravel nor Rock can be found.
        StartOfRound.Instance.footstepSurfaces = [new() { surfaceTag = "Snow" }];
        try
        {
            Assert.Equal(["Snow", "Snow"], Surfaces("DirtPath", "RockCliff"));
        }
        finally
        {
            StartOfRound.Instance.footstepSurfaces = surfaces;
        }
    }

    [Fact]
    public void TheGamesChoiceStandsForATerrainCheckOffTerrainOrAnotherLevel()
    {
        var player = Host.Player;
        player.hit.point = new Vector3(50f, 0f, 150f);
        // Set to 2 first; then a call with true, a call off terrain and a call on another level
        // must each leave it there.
        player.currentFootstepSurfaceIndex = 2;
        player.GetCurrentMaterialStandingOn(true);
        player.standingOnTerrain = false;
        player.GetCurrentMaterialStandingOn(false);
        player.standingOnTerrain = true;
        StartOfRound.Instance!.currentLevel = Host.OtherLevel;
        player.GetCurrentMaterialStandingOn(false);
        Assert.Equal(2, player.currentFootstepSurfaceIndex);
    }

    [Fact]
    public void AHitPastTheTerrainsEdgeIsClampedIntoTheMap() =>
        Assert.Equal(("Gravel", "Snow"), (Host.Footstep(400f, 400f), Host.Footstep(-200f, -200f)));
}
