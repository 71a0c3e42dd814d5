/*
 * Checks the pond's sounds by recording every AudioSource.Play through the static Played event,
 * with its source, clip, position and volume at that moment. The constructor lands and subscribes,
 * and Dispose unsubscribes and takes off, so no test gathers another's sounds. Most tests build a
 * pond at Away with Host.BuildPond and walk enemies in across its south bank with Step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WinterLodge.Example;
using Xunit;

namespace WinterLodge.Tests;

public class WaterTests : IDisposable
{
    /// <summary>Where the rules' ponds lie, away from the moon's pond.</summary>
    private static readonly Vector3 Away = new(100f, 0f, 100f);
    /// <summary>Each sound as it starts: its source, clip, position and volume.</summary>
    private readonly List<(AudioSource source, string clip, Vector3 at, float volume)> played = [];

    public WaterTests()
    {
        Loaded.Land(FestiveMode.Never);
        // Subscribed after landing, so the landing's sounds are not recorded.
        AudioSource.Played += Record;
    }

    public void Dispose()
    {
        AudioSource.Played -= Record;
        Host.TakeOff();
    }

    private void Record(AudioSource source) => played.Add((source, source.clip!.name, source.transform.position, source.volume));

    /// <summary>The pond's voices' sounds, as their sources' names and clips.</summary>
    private List<(string source, string clip)> Voices(WaterSound pond) =>
        [.. played.Where(p => p.source.transform.parent == pond.transform && p.source != pond.shore).Select(p => (p.source.name, p.clip))];

    private List<string> Sounds(WaterSound pond) => [.. Voices(pond).Select(v => v.clip)];

    /// <summary>An enemy of the size that walks in at Away's south bank.</summary>
    private static EnemyAI Wader(EnemySize? size, float x)
    {
        EnemyAI enemy = Host.AddEnemy(size);
        // 0.3 m south of Away, so one Step of 0.6 m takes it to 0.3 m north.
        enemy.transform.position = Away + new Vector3(x, 0f, -0.3f);
        return enemy;
    }

    private static void Step(params EnemyAI[] enemies)
    {
        Host.Run(0.2f);
        // Moved between two runs, so the pond sees each enemy once outside and once inside.
        foreach (EnemyAI enemy in enemies) enemy.transform.position += new Vector3(0f, 0f, 0.6f);
        Host.Run(0.2f);
    }

    [Fact]
    public void TheShoreFollowsTheListenerAndWadersSplashWadeAndDuck()
    {
        WaterSound pond = Host.Pond!;
        Host.MoveWaders();
        Host.Run(1f, Host.MoveWaders);
        Assert.Equal(new Vector3(20f, 0f, 25f), pond.shore.transform.position);
        Host.Run(7f, Host.MoveWaders);
        Assert.Equal(new Vector3(24f, 0f, 25f), pond.shore.transform.position);
        List<string> sounds = Sounds(pond);
        // Wading repeats, so it is left out to check the order of the other sounds.
        Assert.Equal(["BigSplash", "SmallSplash", "HeadUnder", "HeadUp"], sounds.Where(s => s != "Wading"));
        // The Wading sound played at z 25 is expected at volume 0.4, to two decimals.
        Assert.Equal(0.4f, played.First(p => p.clip == "Wading" && p.at.z == 25f).volume, 2);
        // Far from the pond, so the shore is expected to stop.
        Host.PlacePlayer(new Vector3(200f, 0f, 200f));
        Host.Run(0.2f);
        Assert.False(pond.shore.isPlaying);
    }

    [Fact]
    public void NoSplashWhenFirstSeenInTheWaterTeleportedFallingOrOutOfTheVoicesReach()
    {
        WaterSound pond = Host.BuildPond(Away, Host.Square);
        Host.PlacePlayer(Away + new Vector3(-0.3f, 0f, 5f));
        EnemyAI inside = Wader(EnemySize.Medium, 2f);
        // Already at 2, 2 when first seen, so it never crosses the bank.
        inside.transform.position = Away + new Vector3(2f, 0f, 2f);
        EnemyAI teleported = Wader(EnemySize.Medium, 4f);
        teleported.transform.position += new Vector3(0f, 0f, -5f);
        Host.Run(0.2f);
        // Moved from z -5.3 to 0.3 between two runs, a jump rather than a walk.
        teleported.transform.position = Away + new Vector3(4f, 0f, 0.3f);
        Host.Player.isFallingFromJump = true;
        Host.Player.fallValue = -5f;
        Host.PlacePlayer(Away + new Vector3(0.3f, 0f, 5f));
        Host.Run(0.2f);
        Host.Player.isFallingFromJump = false;
        // A 1 m reach, while the last wader enters several metres from the player at x 0.3, z 5.
        pond.voice.maxDistance = 1f;
        Step(Wader(EnemySize.Medium, 6f));
        Assert.DoesNotContain(Sounds(pond), s => s.EndsWith("Splash"));
    }

    [Fact]
    public void ATinyEnemyOrOneWithNoTypeSplashesSmall()
    {
        WaterSound pond = Host.BuildPond(Away, Host.Square);
        Host.PlacePlayer(Away + new Vector3(-3f, 0f, 0f));
        Step(Wader(EnemySize.Tiny, 2f), Wader(null, 6f));
        Assert.Equal(["SmallSplash", "SmallSplash"], Sounds(pond));
    }

    [Fact]
    public void WhenEveryVoiceIsBusyTheNextInTurnIsReused()
    {
        WaterSound pond = Host.BuildPond(Away, Host.Square, voices: 2);
        Host.PlacePlayer(Away + new Vector3(-3f, 0f, 0f));
        Step(Wader(EnemySize.Tiny, 2f), Wader(EnemySize.Tiny, 4f), Wader(EnemySize.Tiny, 6f));
        // The third wader finds both voices busy and takes Voice again, next in turn after Voice
        // 2.
        Assert.Equal(["Voice", "Voice 2", "Voice"], Voices(pond).Select(v => v.source));
    }

    [Fact]
    public void TheNearestShoreIsFoundAcrossNegativeCells()
    {
        WaterSound pond = Host.BuildPond(Away, [-3, -5, -2]);
        Host.PlacePlayer(Away + new Vector3(-8f, 0f, -2.5f));
        Host.Run(0.2f);
        // From x -8 the nearest shore is expected at x -5, at the same z.
        Assert.Equal(Away + new Vector3(-5f, 0f, -2.5f), pond.shore.transform.position);
    }

    [Fact]
    public void RunsThatPaintNothingTurnTheWaterOff() =>
        Assert.False(Host.BuildPond(Away, [0, 5, 2]).enabled);
}
