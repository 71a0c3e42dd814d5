/*
 * Stand-in for Unity's scene manager (UnityEngine.SceneManagement). A scene here is only its name
 * and whether it is loaded: the host loads and unloads scenes by name, and builds their objects
 * itself. Every load passes through the private Internal_SceneLoaded, as in the engine.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.SceneManagement;

public enum LoadSceneMode { Single, Additive }

public readonly struct Scene(string name)
{
    public string name { get; } = name;
    public bool isLoaded => SceneManager.loaded.Contains(name);
}

public static class SceneManager
{
    internal static readonly HashSet<string> loaded = [];
    public static event Action<Scene, LoadSceneMode>? sceneLoaded;
    public static event Action<Scene>? sceneUnloaded;

    public static Scene GetSceneByName(string name) => new(name);

    /// <summary>For the host: loads a scene by name.</summary>
    public static Scene LoadScene(string name, LoadSceneMode mode = LoadSceneMode.Additive)
    {
        Internal_SceneLoaded(new Scene(name), mode);
        return new Scene(name);
    }

    /// <summary>For the host: unloads a scene by name.</summary>
    public static void UnloadScene(string name)
    {
        if (loaded.Remove(name)) sceneUnloaded?.Invoke(new Scene(name));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void Internal_SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        loaded.Add(scene.name);
        Time.timeSinceLevelLoad = 0f;
        sceneLoaded?.Invoke(scene, mode);
    }
}
