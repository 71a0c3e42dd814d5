/*
 * Checks how snow particle systems are kept out of the ship after a normal landing. A check about
 * once a second is expected to give each snow system the KeptOut trigger on the ship's inner room,
 * and to log that once per system.
 */
using System;
using System.Linq;
using UnityEngine;
using WinterLodge.Example;
using Xunit;

namespace WinterLodge.Tests;

public class SnowTests : IDisposable
{
    private const string KeptOut = "enabled True, colliders [ShipInnerRoom], enter Kill, inside Kill, outside Ignore, exit Ignore";

    public SnowTests() => Loaded.Land(FestiveMode.Never);

    public void Dispose() => Host.TakeOff();

    [Fact]
    public void TheSnowSystemsKeepTheShipsInnerRoomAndOthersKeepTheirTrigger()
    {
        // Read before any frame runs, so the third system must end as it began.
        string unrelated = Host.Trigger(Host.ParticleSystems[2]);
        int mark = Loaded.Mark;
        Host.Run(1.1f);
        Assert.Equal([$"SnowyWeatherEffect(Clone): {KeptOut}", $"Flakes: {KeptOut}", unrelated],
            Host.ParticleSystems.Select(Host.Trigger));
        Assert.Equal(["(SnowyWeatherEffect(Clone))", "(Flakes)"], Loaded.LogSince(mark).Split('\n')
            .Where(line => line.Contains("[Weather] Snow kept out of the ship")).Select(line => line.Split(' ').Last()));
    }

    [Fact]
    public void ACheckRunsOncePerSecondSetsUpOnlyNewSnowAndCatchesLaterSnowAtTheNext()
    {
        while (!Host.ParticleSystems[0].trigger.enabled) Host.Run(Host.Frame);
        int mark = Loaded.Mark;
        GameObject later = new("SnowyWeatherEffect(Clone)");
        later.transform.parent = Host.Root!.transform;
        ParticleSystem snow = later.AddComponent<ParticleSystem>();
        Host.Run(0.8f);
        // 0.8 s after the first check the new snow is still untouched; by 1.1 s the next check has
        // set it up and logged only it.
        Assert.False(snow.trigger.enabled);
        Host.Run(0.3f);
        Assert.True(snow.trigger.enabled);
        Assert.Single(Loaded.LogSince(mark).Split('\n'), line => line.Contains("Snow kept out"));
    }

    [Fact]
    public void AnotherLevelOrNoShipInnerRoomChangesNothing()
    {
        StartOfRound.Instance!.currentLevel = Host.OtherLevel;
        Host.Run(1.1f);
        StartOfRound.Instance.currentLevel = Host.Level;
        Collider ship = StartOfRound.Instance.shipInnerRoomBounds!;
        StartOfRound.Instance.shipInnerRoomBounds = null;
        Host.Run(1.1f);
        StartOfRound.Instance.shipInnerRoomBounds = ship;
        Assert.False(Host.ParticleSystems[0].trigger.enabled);
    }
}
