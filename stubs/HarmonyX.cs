/*
 * Stand-in for the one call of HarmonyX (BepInEx's fork of Harmony) that Lib.Harmony does not
 * have: PatchAll(Type), which applies the patches of one class. Lib.Harmony does the patching.
 */
using System;

namespace HarmonyLib;

public static class HarmonyXExtensions
{
    public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
}
