/*
 * The example's start: plays the host's part on the console, then one landing on the moon.
 */
using System;
using UnityEngine;
using WinterLodge.Example;

// Prints the spawn weights around a landing, the weather weights and footstep surfaces, then runs
// 0.1 s frames while the player and enemy wade into the pond, printing sound starts, the shore
// source's position and garland steps; Start must come before Land, whose scene load resets the
// level clock that MoveWaders reads.
Host.Start();
Console.WriteLine("Weights before the landing: " + Host.Weights());
string scene = Host.Land();
Console.WriteLine($"Landed on {scene}; the level's sceneName is {Host.Level.sceneName}");
Console.WriteLine("Weights on the landing: " + Host.Weights());
Console.WriteLine("Weather on the moon: " + Host.WeatherWeights(Host.Level));
Console.WriteLine("Weather on another level: " + Host.WeatherWeights(Host.OtherLevel));
Console.WriteLine($"Footsteps at x = 50, 150, 250: {Host.Footstep(50f, 150f)}, {Host.Footstep(150f, 150f)}, {Host.Footstep(250f, 150f)}");
AudioSource.Played += source => Console.WriteLine(
    $"Sound {source.clip!.name} starts at {source.transform.position}, volume {source.volume:0.00}");
Host.MoveWaders();
// Starts below any real step, since (int)(t / 1.5) is never negative, so the first frame always
// prints the garland if there is one.
int step = -1;
void AfterFrame()
{
    Host.MoveWaders();
    if (Time.frameCount % 10 == 0)
        Console.WriteLine($"At {Time.timeSinceLevelLoad:0.0} s the shore sound is at {Host.Pond!.shore.transform.position}");
    if (Host.Garland != null && (int)(Time.timeSinceLevelLoad / Host.Garland.interval) != step)
    {
        step = (int)(Time.timeSinceLevelLoad / Host.Garland.interval);
        Console.WriteLine($"Garland at {Time.timeSinceLevelLoad:0.0} s: {Host.GarlandState()}");
    }
}
// 1.1 s and then 6.9 s give 11 plus 69 frames, 8 s in all, which runs past the head dip that ends
// at 6.5 s.
Host.Run(1.1f, AfterFrame);
foreach (ParticleSystem system in Host.ParticleSystems)
    Console.WriteLine("Trigger of " + Host.Trigger(system));
Host.Run(6.9f, AfterFrame);
Host.PlacePlayer(new Vector3(200f, 0f, 200f));
Host.Run(0.2f);
Console.WriteLine($"With the listener 240 m from the pond, the shore sound is playing: {Host.Pond!.shore.isPlaying}");
Host.TakeOff();
Console.WriteLine("Weights after the take-off: " + Host.Weights());
