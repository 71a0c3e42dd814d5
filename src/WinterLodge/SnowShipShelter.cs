/*
 * Keeps snow particles out of the ship on the two lodge scenes. Init creates a hidden host object
 * that survives scene loads. Once a second, the host checks whether one of those scenes is loaded
 * and looks for particle systems named after the snowfall effect or nested under it. Each such
 * system gets a trigger that holds only the ship's inner-room collider and kills particles
 * entering or inside it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WinterLodge;

/// <summary>
/// Keeps the snowfall out of the ship on the lodge's maps.
///
/// Every snowfall particle system gets the ship's inner room as its only trigger collider, and
/// particles that enter or are inside it are killed.
/// </summary>
internal sealed class SnowShipShelter : MonoBehaviour
{
    const string EffectName = "SnowyWeatherEffect";
    const float CheckInterval = 1f;

    static readonly HashSet<string> Scenes = new HashSet<string> { "WinterLodgeScene", "WinterLodgeFestiveScene" };

    float nextCheck;

    internal static void Init()
    {
        var host = new GameObject("WinterLodge.SnowShipShelter")
        {
            hideFlags = HideFlags.HideAndDontSave,
        };
        // Survives scene loads, so the check keeps running across rounds.
        DontDestroyOnLoad(host);
        host.AddComponent<SnowShipShelter>();
    }

    void Update()
    {
        // Unscaled time keeps the once-a-second check going even when the time scale is zero.
        if (Time.unscaledTime < nextCheck) return;
        nextCheck = Time.unscaledTime + CheckInterval;

        StartOfRound round = StartOfRound.Instance;
        if (round == null || round.currentLevel == null || !Scenes.Contains(round.currentLevel.sceneName))
        {
            return;
        }

        Collider inside = round.shipInnerRoomBounds;
        if (inside == null) return;

        // Searches every active particle system in loaded scenes, so snow spawned after a previous
        // check is caught.
        ParticleSystem[] systems = FindObjectsOfType<ParticleSystem>();
        for (int index = 0; index < systems.Length; index++)
        {
            ParticleSystem system = systems[index];
            if (!IsSnowfall(system.transform))
            {
                continue;
            }

            ParticleSystem.TriggerModule triggers = system.trigger;
            // Systems already set up are skipped, so each is reconfigured and logged once.
            bool keptOut = triggers.enabled
                        && triggers.colliderCount == 1
                        && triggers.GetCollider(0) == inside;

            if (keptOut) continue;

            // Whatever colliders the trigger had are replaced by the ship's inner room.
            while (triggers.colliderCount > 0) triggers.RemoveCollider(0);
            triggers.enabled = true;
            triggers.AddCollider(inside);
            triggers.enter = ParticleSystemOverlapAction.Kill;
            triggers.inside = ParticleSystemOverlapAction.Kill;
            triggers.outside = ParticleSystemOverlapAction.Ignore;
            triggers.exit = ParticleSystemOverlapAction.Ignore;

            Plugin.Logger.LogInfo("[Weather] Snow kept out of the ship (" + system.name + ")");
        }
    }

    /// <summary>True for the snowfall effect or anything nested under it.</summary>
    static bool IsSnowfall(Transform t)
    {
        while (t != null)
        {
            // StartsWith also matches names with a suffix, such as an instantiated "(Clone)".
            if (t.name.StartsWith(EffectName)) return true;
            t = t.parent;
        }
        return false;
    }
}
