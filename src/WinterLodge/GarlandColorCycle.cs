/*
 * Start collects, once, the direct children whose renderer already uses one of the pattern
 * materials. Update then moves all of them one pattern step each time the level time crosses
 * another interval, and does nothing between steps. The script turns itself off when there is
 * nothing to cycle.
 */
using UnityEngine;

namespace WinterLodge;

/// <summary>
/// Turns each child garland into a colour cycle. Every interval a garland's bulbs take the next
/// material of the pattern, and its lights take the colour that goes with that material. The
/// material is switched per Renderer, so every garland runs its own cycle from its own start.
/// </summary>
public class GarlandColorCycle : MonoBehaviour
{
    [Tooltip("The bulb material of each colour in the pattern, in order.")]
    public Material[] materials = [];

    [Tooltip("The light colour that goes with each material, in the same order.")]
    public Color[] lightColors = [];

    [Tooltip("Seconds each colour stays on.")]
    [Min(0.1f)]
    public float interval = 1.5f;

    /// <summary>
    /// A garland: its renderer, its lights and the pattern index its bulbs start on. Children
    /// whose material is not part of the pattern take no part in the cycle.
    /// </summary>
    private sealed class Garland
    {
        public Renderer renderer;
        public Light[] lights;
        public int start;
    }

    private readonly System.Collections.Generic.List<Garland> garlands = new();
    /// <summary>
    /// Starts at -1 so the first Update always applies a step, because the step taken from the
    /// level time is never negative.
    /// </summary>
    private int step = -1;

    private void Start()
    {
        // With an empty pattern, the modulo in Update would have nothing to divide by.
        if (materials.Length == 0)
        {
            enabled = false;
            return;
        }

        foreach (Transform child in transform)
        {
            Renderer childRenderer = child.GetComponent<Renderer>();
            if (childRenderer == null)
                continue;
            // The child's current material sets where its cycle starts, so garlands that begin on
            // different colours stay offset from each other.
            int start = System.Array.IndexOf(materials, childRenderer.sharedMaterial);
            if (start < 0)
                continue;
            garlands.Add(new Garland
            {
                renderer = childRenderer,
                lights = child.GetComponentsInChildren<Light>(true),
                start = start
            });
        }

        if (garlands.Count == 0)
            enabled = false;
    }

    private void Update()
    {
        // Example: with an interval of 1.5, a level time of 4.6 s gives step 3.
        int currentStep = (int)(Time.timeSinceLevelLoad / interval);
        if (currentStep == step)
            return;
        step = currentStep;

        foreach (Garland garland in garlands)
        {
            // Example: start 2, step 3 and four materials give (2 + 3) % 4 = 1.
            int i = (garland.start + step) % materials.Length;
            // Switched per Renderer so other garlands sharing the material keep their colour.
            garland.renderer.sharedMaterial = materials[i];
            // With fewer colours than materials, the lights keep their last colour on steps past
            // the end of the list.
            if (i >= lightColors.Length)
                continue;
            foreach (Light light in garland.lights)
                light.color = lightColors[i];
        }
    }
}
