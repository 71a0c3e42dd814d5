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
Host.TakeOff();
Console.WriteLine("Weights after the take-off: " + Host.Weights());
