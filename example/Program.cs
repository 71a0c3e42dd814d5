/*
 * The example's start: plays the host's part on the console, then one landing on the moon.
 */
using System;
using UnityEngine;
using WinterLodge.Example;

Host.Start();
Console.WriteLine("Weights before the landing: " + Host.Weights());
string scene = Host.Land();
Console.WriteLine($"Landed on {scene}; the level's sceneName is {Host.Level.sceneName}");
Console.WriteLine("Weights on the landing: " + Host.Weights());
Console.WriteLine("Weather on the moon: " + Host.WeatherWeights(Host.Level));
Console.WriteLine("Weather on another level: " + Host.WeatherWeights(Host.OtherLevel));
Console.WriteLine($"Footsteps at x = 50, 150, 250: {Host.Footstep(50f, 150f)}, {Host.Footstep(150f, 150f)}, {Host.Footstep(250f, 150f)}");
int step = -1;
void AfterFrame()
{
    if (Host.Garland != null && (int)(Time.timeSinceLevelLoad / Host.Garland.interval) != step)
    {
        step = (int)(Time.timeSinceLevelLoad / Host.Garland.interval);
        Console.WriteLine($"Garland at {Time.timeSinceLevelLoad:0.0} s: {Host.GarlandState()}");
    }
}
Host.Run(1.1f, AfterFrame);
foreach (ParticleSystem system in Host.ParticleSystems)
    Console.WriteLine("Trigger of " + Host.Trigger(system));
Host.Run(4f, AfterFrame);
Host.TakeOff();
Console.WriteLine("Weights after the take-off: " + Host.Weights());
