/*
 * The example's start: plays the host's part on the console, then one landing on the moon.
 */
using System;
using WinterLodge.Example;

Host.Start();
Console.WriteLine("Weights before the landing: " + Host.Weights());
string scene = Host.Land();
Console.WriteLine($"Landed on {scene}; the level's sceneName is {Host.Level.sceneName}");
Console.WriteLine("Weights on the landing: " + Host.Weights());
Console.WriteLine("Weather on the moon: " + Host.WeatherWeights(Host.Level));
Console.WriteLine("Weather on another level: " + Host.WeatherWeights(Host.OtherLevel));
Console.WriteLine($"Footsteps at x = 50, 150, 250: {Host.Footstep(50f, 150f)}, {Host.Footstep(150f, 150f)}, {Host.Footstep(250f, 150f)}");
Host.TakeOff();
Console.WriteLine("Weights after the take-off: " + Host.Weights());
