/*
 * Checks the garland colour cycle after a festive landing. RunTo runs frames up to a level time,
 * and Host.GarlandState lists each bulb renderer's material with its light's colour.
 */
using System;
using UnityEngine;
using WinterLodge.Example;
using Xunit;

namespace WinterLodge.Tests;

public class GarlandTests : IDisposable
{
    public GarlandTests() => Loaded.Land(FestiveMode.Always);

    public void Dispose() => Host.TakeOff();

    /// <summary>Frames up to the level time, from the landing.</summary>
    private static void RunTo(float seconds) => Host.Run(seconds - Time.timeSinceLevelLoad);

    [Fact]
    public void EachStepMovesTheBulbsOnAndTheLightsKeepTheirLastColourPastTheList()
    {
        // Checks come 1.5 s apart. BulbsA steps Red, Green, Blue, Red and BulbsB Blue, Red, Green,
        // Blue, while Gold, on no pattern material, stays.
        const string untouched = "BulbsC Gold light (1, 1, 1)";
        RunTo(0.2f);
        Assert.Equal($"BulbsA Red light (1, 0, 0), BulbsB Blue light (1, 1, 1), {untouched}", Host.GarlandState());
        RunTo(1.6f);
        Assert.Equal($"BulbsA Green light (0, 1, 0), BulbsB Red light (1, 0, 0), {untouched}", Host.GarlandState());
        RunTo(3.1f);
        Assert.Equal($"BulbsA Blue light (0, 1, 0), BulbsB Green light (0, 1, 0), {untouched}", Host.GarlandState());
        RunTo(4.6f);
        Assert.Equal($"BulbsA Red light (1, 0, 0), BulbsB Blue light (0, 1, 0), {untouched}", Host.GarlandState());
    }

    [Fact]
    public void NothingChangesBetweenIntervalCrossings()
    {
        RunTo(0.2f);
        Renderer bulbs = Host.Garland!.GetComponentsInChildren<Renderer>(true)[0];
        bulbs.sharedMaterial = Host.Bulbs[1];
        // After RunTo(0.2f) this runs 1.2 s more, still short of the change the first test sees by
        // 1.6 s.
        RunTo(1.4f);
        Assert.Equal(Host.Bulbs[1], bulbs.sharedMaterial);
    }

    [Fact]
    public void AnEmptyPatternOrNoChildOnAPatternMaterialTurnsTheCycleOff()
    {
        GarlandColorCycle empty = new GameObject("Empty").AddComponent<GarlandColorCycle>();
        GarlandColorCycle unmatched = new GameObject("Unmatched").AddComponent<GarlandColorCycle>();
        unmatched.materials = Host.Bulbs;
        GameObject gold = new("Gold");
        gold.transform.parent = unmatched.transform;
        gold.AddComponent<Renderer>().sharedMaterial = new Material { name = "Gold" };
        // One frame lets both cycles start.
        Host.Run(Host.Frame);
        // Deactivated so these extra objects, which stay listed for the process, run in no later
        // frame.
        empty.gameObject.SetActive(false);
        unmatched.gameObject.SetActive(false);
        Assert.Equal((false, false), (empty.enabled, unmatched.enabled));
    }
}
