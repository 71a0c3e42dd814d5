/*
 * Stand-in for DawnLib, the content library that registers the moon and rolls its scene, which is
 * not served here: a small working replacement for what the plug-in calls. The moon registry is
 * filled by the host and frozen once, and a landing rolls the moon's scene by the weights that
 * its scenes' tables give.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dawn;

public static class LethalContent
{
    public static Registry<DawnMoonInfo> Moons { get; set; } = new();
}

public sealed class Registry<T>
{
    private readonly List<T> values = [];
    public bool IsFrozen { get; private set; }
    public event Action? OnFreeze;
    public IEnumerable<T> Values => values;

    public void Add(T value)
    {
        if (IsFrozen) throw new InvalidOperationException("The registry is frozen.");
        values.Add(value);
    }

    public void Freeze()
    {
        if (IsFrozen) return;
        IsFrozen = true;
        OnFreeze?.Invoke();
    }
}

public sealed class DawnMoonInfo(SelectableLevel level, params CustomMoonSceneInfo[] scenes)
{
    public SelectableLevel Level { get; } = level;
    public List<CustomMoonSceneInfo> Scenes { get; } = [.. scenes];

    /// <summary>
    /// Rolls the scene for a landing, weighted by each scene's weight; a scene whose weight is
    /// null or 0 is never picked. Null when no scene has a weight.
    /// </summary>
    public CustomMoonSceneInfo? RollScene(SpawnWeightContext context)
    {
        var weighted = Scenes.Select(s => (scene: s, weight: Math.Max(0, s.Weight.GetFor(this, context) ?? 0))).ToList();
        long roll = (long)(Random.Shared.NextDouble() * weighted.Sum(w => (long)w.weight));
        foreach ((CustomMoonSceneInfo scene, int weight) in weighted)
        {
            if (roll < weight) return scene;
            roll -= weight;
        }
        return null;
    }
}

public sealed class CustomMoonSceneInfo(string sceneName, int weight)
{
    public string SceneName { get; } = sceneName;
    public ProviderTable<int?, DawnMoonInfo, SpawnWeightContext> Weight { get; private set; } =
        new WeightTableBuilder<DawnMoonInfo, SpawnWeightContext>().SetGlobalWeight(new Fixed(weight)).Build();

    private sealed class Fixed(int weight) : IContextualProvider<int?, DawnMoonInfo, SpawnWeightContext>
    {
        public int? Provide(DawnMoonInfo info, SpawnWeightContext context) => weight;
    }
}

/// <summary>What a weight is asked for: here only the moon being landed on.</summary>
public sealed class SpawnWeightContext(DawnMoonInfo moon)
{
    public DawnMoonInfo Moon { get; } = moon;
}

public interface IContextualProvider<T, TInfo, TContext>
{
    T Provide(TInfo info, TContext context);
}

public sealed class ProviderTable<T, TInfo, TContext>(IContextualProvider<T, TInfo, TContext>? global)
{
    /// <summary>The global provider's answer, or the default when the table has none.</summary>
    public T? GetFor(TInfo info, TContext context) => global != null ? global.Provide(info, context) : default;
}

public sealed class WeightTableBuilder<TInfo, TContext>
{
    private IContextualProvider<int?, TInfo, TContext>? global;

    public WeightTableBuilder<TInfo, TContext> SetGlobalWeight(IContextualProvider<int?, TInfo, TContext> provider)
    {
        global = provider;
        return this;
    }

    public ProviderTable<int?, TInfo, TContext> Build() => new(global);
}
