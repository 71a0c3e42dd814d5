/*
 * Stand-in for the Unity engine (UnityEngine), which is not on this machine. It is no engine: it
 * holds the objects, components and clock that the plug-in's code reads and writes, calls the
 * MonoBehaviour messages Awake, Start and Update by name as the engine does, and lets a host run
 * frames with Time.RunFrame. Nothing is rendered, simulated or heard.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public enum HideFlags { None = 0, HideAndDontSave = 61 }

public class Object
{
    private string objectName = "";
    public virtual string name { get => objectName; set => objectName = value; }
    public HideFlags hideFlags;

    public static GameObject Instantiate(GameObject original, Transform parent)
    {
        // The copy keeps the original's name, where Unity adds "(Clone)". Only the root's own
        // components are copied here, while Unity copies the whole hierarchy with its children.
        var copy = new GameObject(original.name, active: false);
        copy.transform.parent = parent;
        copy.transform.position = original.transform.position;
        foreach (Component component in original.components.Where(c => c is not Transform))
            copy.Attach(component.Copy());
        copy.SetActive(original.activeSelf);
        return copy;
    }

    /// <summary>The enabled-or-not components of type T on every active object.</summary>
    public static T[] FindObjectsOfType<T>() where T : Object =>
        GameObject.all.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();

    /// <summary>Scenes are not destroyed here, so every object already survives them.</summary>
    public static void DontDestroyOnLoad(Object target) { }
}

public sealed class GameObject : Object
{
    /// <summary>
    /// Nothing ever leaves this list, as there is no Destroy here; Unity drops destroyed objects.
    /// </summary>
    internal static readonly List<GameObject> all = [];
    internal readonly List<Component> components = [];
    public Transform transform { get; } = new();
    public bool activeSelf { get; private set; }
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public GameObject(string name) : this(name, active: true) { }

    /// <summary>For the host, as a scene holds it: an inactive object's Awake waits for SetActive(true).</summary>
    public GameObject(string name, bool active)
    {
        this.name = name;
        activeSelf = active;
        Attach(transform);
        all.Add(this);
    }

    public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

    internal Component Attach(Component component)
    {
        component.gameObject = this;
        components.Add(component);
        if (activeInHierarchy) component.Awaken();
        return component;
    }

    public T? GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

    public void SetActive(bool value)
    {
        activeSelf = value;
        // Only Awake is sent here, and nothing happens on deactivation. Unity also sends OnEnable
        // and OnDisable when an object's active state changes.
        if (activeInHierarchy) Awaken(this);
    }

    private static void Awaken(GameObject target)
    {
        foreach (Component component in target.components.ToList()) component.Awaken();
        foreach (Transform child in target.transform)
            if (child.gameObject.activeSelf) Awaken(child.gameObject);
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; } = null!;
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    internal bool awoken;

    public T? GetComponent<T>() where T : class => gameObject.GetComponent<T>();

    public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
    {
        var found = new List<T>();
        Collect(transform, includeInactive, found);
        return found.ToArray();
    }

    private static void Collect<T>(Transform at, bool includeInactive, List<T> found) where T : class
    {
        if (!includeInactive && !at.gameObject.activeInHierarchy) return;
        found.AddRange(at.gameObject.components.OfType<T>());
        foreach (Transform child in at) Collect(child, includeInactive, found);
    }

    internal void Awaken()
    {
        if (awoken) return;
        awoken = true;
        Message("Awake");
    }

    /// <summary>Calls a MonoBehaviour message, private or public, by name, as the engine does.</summary>
    internal void Message(string message) =>
        GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
            ?.Invoke(this, null);

    internal Component Copy()
    {
        var copy = (Component)MemberwiseClone();
        copy.awoken = false;
        return copy;
    }
}

public sealed class Transform : Component, IEnumerable
{
    private Transform? parentTransform;
    private readonly List<Transform> children = [];
    /// <summary>The world position; a child does not move with its parent here.</summary>
    public Vector3 position;

    public Transform? parent
    {
        get => parentTransform;
        set
        {
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
        }
    }

    public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    internal bool started;
}

public static class Time
{
    public static float time { get; private set; }
    public static float unscaledTime { get; private set; }
    public static float deltaTime { get; private set; }
    public static float timeSinceLevelLoad { get; internal set; }
    public static int frameCount { get; private set; }

    /// <summary>
    /// For the host: runs one frame. The clock moves on, then each enabled MonoBehaviour of an
    /// active object gets Start once and Update.
    /// </summary>
    public static void RunFrame(float seconds)
    {
        frameCount++;
        deltaTime = seconds;
        time += seconds;
        unscaledTime += seconds;
        timeSinceLevelLoad += seconds;
        foreach (MonoBehaviour behaviour in GameObject.all.Where(o => o.activeInHierarchy)
                     .SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList())
        {
            if (!behaviour.enabled) continue;
            if (!behaviour.started)
            {
                behaviour.started = true;
                behaviour.Message("Start");
            }
            if (behaviour.enabled) behaviour.Message("Update");
        }
    }
}

public static class Random
{
    private static readonly System.Random random = new();
    /// <summary>
    /// The maximum is never returned here, since NextDouble stays below 1; Unity's float Range
    /// includes it.
    /// </summary>
    public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    public static int Range(int min, int max) => max > min ? random.Next(min, max) : min;
}

public static class Mathf
{
    public static float Max(float a, float b) => Math.Max(a, b);
    public static int Max(int a, int b) => Math.Max(a, b);
    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    public static float Clamp01(float value) => Clamp(value, 0f, 1f);
    public static float Abs(float value) => Math.Abs(value);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    public static int CeilToInt(float value) => (int)Math.Ceiling(value);
    public static int FloorToInt(float value) => (int)Math.Floor(value);
}

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;
    public readonly float sqrMagnitude => x * x + y * y + z * z;
    public readonly float magnitude => MathF.Sqrt(sqrMagnitude);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);

    public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
    {
        Vector3 toTarget = target - current;
        float distance = toTarget.magnitude;
        return distance <= maxDistanceDelta || distance == 0f ? target : current + toTarget * (maxDistanceDelta / distance);
    }

    public override readonly string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
}

public record struct Vector2Int(int x, int y)
{
    public static Vector2Int right => new(1, 0);
    public static Vector2Int left => new(-1, 0);
    public static Vector2Int up => new(0, 1);
    public static Vector2Int down => new(0, -1);
    public static Vector2Int operator +(Vector2Int a, Vector2Int b) => new(a.x + b.x, a.y + b.y);
}

public record struct Color(float r, float g, float b, float a = 1f);

public class Material : Object { }

public class Renderer : Component
{
    public Material? sharedMaterial;
}

public class Light : Behaviour
{
    public Color color;
}

public class Collider : Component { }

public enum ParticleSystemOverlapAction { Ignore, Kill, Callback }

/// <summary>Holds a particle system's trigger settings; the particles themselves are not simulated.</summary>
public class ParticleSystem : Component
{
    private bool triggerEnabled;
    private readonly List<Component> triggerColliders = [];
    private readonly ParticleSystemOverlapAction[] triggerActions = new ParticleSystemOverlapAction[4];

    public TriggerModule trigger => new(this);

    /// <summary>A view of its system's trigger: a copy still reads and writes that system.</summary>
    public struct TriggerModule(ParticleSystem system)
    {
        public bool enabled { readonly get => system.triggerEnabled; set => system.triggerEnabled = value; }
        public readonly int colliderCount => system.triggerColliders.Count;
        public readonly Component GetCollider(int index) => system.triggerColliders[index];
        public readonly void RemoveCollider(int index) => system.triggerColliders.RemoveAt(index);
        public readonly void AddCollider(Component collider) => system.triggerColliders.Add(collider);
        public ParticleSystemOverlapAction enter { readonly get => system.triggerActions[0]; set => system.triggerActions[0] = value; }
        public ParticleSystemOverlapAction inside { readonly get => system.triggerActions[1]; set => system.triggerActions[1] = value; }
        public ParticleSystemOverlapAction outside { readonly get => system.triggerActions[2]; set => system.triggerActions[2] = value; }
        public ParticleSystemOverlapAction exit { readonly get => system.triggerActions[3]; set => system.triggerActions[3] = value; }
    }
}

public class AudioClip : Object
{
    public float length;
}

/// <summary>Plays nothing aloud: it keeps the state a source has, and when a clip's length is over.</summary>
public class AudioSource : Behaviour
{
    /// <summary>For the host: raised when a source starts playing.</summary>
    public static event Action<AudioSource>? Played;

    /// <summary>
    /// No Awake is defined here, so a source never starts by itself. Unity plays the clip on awake
    /// when this is set.
    /// </summary>
    public bool playOnAwake = true;
    public bool loop;
    public AudioClip? clip;
    public float time;
    public float maxDistance = 500f;
    public float pitch = 1f;
    public float volume = 1f;
    private bool playing;
    private float startedAt;

    /// <summary>
    /// The end of a clip ignores pitch here, while in Unity a pitch above 1 plays the clip faster,
    /// so it ends sooner.
    /// </summary>
    public bool isPlaying => playing && (loop || clip == null || Time.time - startedAt < clip.length - time);

    public void Play()
    {
        playing = true;
        startedAt = Time.time;
        Played?.Invoke(this);
    }

    public void Pause()
    {
        if (isPlaying && clip != null) time = (time + Time.time - startedAt) % Math.Max(clip.length, 0.001f);
        playing = false;
    }

    public void Stop()
    {
        playing = false;
        time = 0f;
    }
}

public class AudioListener : Behaviour { }

public class Camera : Behaviour { }

public struct RaycastHit
{
    public Vector3 point;
}

public class TerrainLayer : Object { }

public class TerrainData : Object
{
    public TerrainLayer?[] terrainLayers = [];
    public Vector3 size;
}

public class Terrain : Behaviour
{
    /// <summary>
    /// A settable field for the host here; in Unity the engine keeps this as a read-only property.
    /// </summary>
    public static Terrain? activeTerrain;
    public TerrainData? terrainData;
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class TooltipAttribute(string tooltip) : Attribute
{
    public string tooltip = tooltip;
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class MinAttribute(float min) : Attribute
{
    public float min = min;
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class HeaderAttribute(string header) : Attribute
{
    public string header = header;
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class HideInInspectorAttribute : Attribute { }

[AttributeUsage(AttributeTargets.Field)]
public sealed class RangeAttribute(float min, float max) : Attribute
{
    public float min = min, max = max;
}
