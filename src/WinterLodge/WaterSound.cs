/*
 * Plays water sounds for a flat grid of painted cells at this object's height. Awake decodes the
 * stored runs into a cell set, files the edge cells into 16-by-16-cell buckets, silences the shore
 * source and clones the splash source into a pool. Every 0.1 s, Update finds the water nearest the
 * audio listener through those buckets and sets it as the shore target. It then compares each
 * living player outside the factory and each outdoor enemy with its state from the previous check
 * to decide splash, wading and head sounds. Between checks, the shore source slides toward its
 * target every frame. Movers missing from a check are dropped.
 */
using System;
using System.Collections.Generic;
using GameNetcodeStuff;
using UnityEngine;
using Random = UnityEngine.Random;

namespace WinterLodge;

/// <summary>
/// Water for the lodge: shore sound, splashes and wading.
///
/// The water is one flat plane at this object's height. The cells are stored as runs of x per row,
/// so the painted shape stays small enough to live in the scene.
///
/// Splashes and wading are worked out at the water itself rather than from a trigger on the feet.
/// Feet, head and speed decide it instead.
///
/// The shore sound does not jump between sources. The nearest water of all is found, and a
/// separate sound glides toward it at a fixed speed, so walking along the shore slides it rather
/// than cutting.
/// </summary>
public class WaterSound : MonoBehaviour
{
    [Header("Water")]
    [Tooltip("Size of a painted cell, in metres. Cells count from this object's position; its height is the water level.")]
    public float cellSize = 1f;

    [Tooltip("How deep the water is, in metres.")]
    public float depth = 20f;

    [HideInInspector]
    public int[] runs = new int[0];

    [Header("Shore")]
    [Tooltip("Looping source that moves to the water nearest the listener. Its max distance is how far the water is heard.")]
    public AudioSource shore;

    [Tooltip("How fast the shore sound slides along the water, in metres per second, so it never jumps.")]
    public float followSpeed = 15f;

    [Header("Splashes")]
    [Tooltip("Source for splashes and wading. Copies are made of it at runtime, so several can play at once.")]
    public AudioSource voice;

    [Tooltip("How many splash and wading sounds can play at once for this water.")]
    public int voices = 6;

    [Tooltip("Volume of the splashes when someone steps in or goes under.")]
    [Range(0f, 1f)]
    public float splashVolume = 0.5f;

    public AudioClip[] smallSplashes = new AudioClip[0];

    [Tooltip("For enemies of Medium and Giant size.")]
    public AudioClip[] bigSplashes = new AudioClip[0];

    public AudioClip[] wading = new AudioClip[0];
    public AudioClip[] headUnder = new AudioClip[0];
    public AudioClip[] headUp = new AudioClip[0];

    [Tooltip("Speed, in metres per second, above which someone in the water makes wading sounds.")]
    public float wadeSpeed = 0.8f;

    [Tooltip("Volume of your own wading, which vanilla's water sound already covers a little.")]
    [Range(0f, 1f)]
    public float ownWadingVolume = 0.6f;

    public bool players = true;
    public bool enemies = true;

    /// <summary>
    /// Painted cells as (x, z) grid coordinates relative to this object's position.
    /// </summary>
    readonly HashSet<Vector2Int> cells = new HashSet<Vector2Int>();

    // Edge cells by bucket, so the nearest water is found in the surrounding buckets instead of
    // testing every shore cell.
    readonly Dictionary<Vector2Int, List<Vector2Int>> shoreCells = new Dictionary<Vector2Int, List<Vector2Int>>();
    /// <summary>
    /// Per-player or per-enemy state carried from one check to the next, pruned at the end of each
    /// check.
    /// </summary>
    readonly Dictionary<Component, Mover> movers = new Dictionary<Component, Mover>();
    /// <summary>
    /// Reused scratch list, because movers cannot be changed while it is being enumerated.
    /// </summary>
    readonly List<Component> gone = new List<Component>();
    AudioSource[] pool = new AudioSource[0];
    /// <summary>
    /// Pool index where Play starts looking for an idle source.
    /// </summary>
    int nextVoice;
    float nextTick;
    Vector3 shoreTarget;
    bool shoreHeard;

    /// <summary>
    /// Also the divisor for speed in Check, so speeds assume checks exactly this far apart.
    /// </summary>
    const float Tick = 0.1f;
    const int Bucket = 16;
    /// <summary>
    /// Feet up to this far above the surface still count as wet.
    /// </summary>
    const float FeetAbove = 0.15f;

    float Level => transform.position.y;

    sealed class Mover
    {
        public bool inWater;
        public bool headUnder;
        public Vector3 last;
        public float nextWade;
        public bool seen;
    }

    void Awake()
    {
        cellSize = Mathf.Max(0.25f, cellSize);
        cells.UnionWith(Decode(runs));

        foreach (Vector2Int cell in cells)
        {
            // A cell is an edge if any of its four side neighbours is missing; diagonal gaps do
            // not count.
            if (!cells.Contains(cell + Vector2Int.right) || !cells.Contains(cell + Vector2Int.left)
             || !cells.Contains(cell + Vector2Int.up) || !cells.Contains(cell + Vector2Int.down))
            {
                // Floor division keeps negative cells in the right bucket: x = -1 goes to bucket
                // -1, not 0.
                Vector2Int bucket = new Vector2Int(FloorDiv(cell.x, Bucket), FloorDiv(cell.y, Bucket));
                if (!shoreCells.TryGetValue(bucket, out List<Vector2Int> list)) shoreCells[bucket] = list = new List<Vector2Int>();
                list.Add(cell);
            }
        }

        if (shore != null)
        {
            // Start silent and at a random point, so setting the clip here, even from Play On Awake,
            // can never play audibly before the first check.
            shore.playOnAwake = false;
            shore.loop = true;
            shore.Stop();
            if (shore.clip != null) shore.time = Random.Range(0f, shore.clip.length);
        }

        if (voice != null)
        {
            voice.playOnAwake = false;
            voice.loop = false;
            voice.Stop();
            // Slot 0 is the voice itself, and the rest are copies under the same parent.
            pool = new AudioSource[Mathf.Max(1, voices)];
            pool[0] = voice;
            for (int i = 1; i < pool.Length; i++)
            {
                pool[i] = Instantiate(voice.gameObject, voice.transform.parent).GetComponent<AudioSource>();
                pool[i].name = voice.name + " " + (i + 1);
            }
        }

        // With no water, Update never runs, so no sound plays.
        if (cells.Count == 0) enabled = false;
    }

    void Update()
    {
        Transform listener = Listener();

        if (Time.time >= nextTick)
        {
            nextTick = Time.time + Tick;

            if (shore != null) AimShore(listener);
            // Movers are only checked when a listener exists, because loudness depends on distance
            // to it.
            if (pool.Length > 0 && listener != null) CheckMovers(listener.position);
        }

        if (shore != null && shoreHeard)
        {
            // Runs every frame, not per tick, so the slide is smooth: at 15 m/s and 60 fps it
            // moves 0.25 m per frame.
            shore.transform.position = Vector3.MoveTowards(
                shore.transform.position, shoreTarget, followSpeed * Time.deltaTime);
        }
    }

    static Transform Listener()
    {
        StartOfRound round = StartOfRound.Instance;
        return round != null && round.audioListener != null ? round.audioListener.transform : null;
    }

    void AimShore(Transform listener)
    {
        // Not heard from far below the surface.
        bool heard = listener != null && listener.position.y > -80f
                  && Nearest(listener.position, shore.maxDistance, out shoreTarget);

        // Jump to the first shore when it becomes audible, so it starts near rather than
        // sliding in from wherever it last was.
        if (heard && !shoreHeard) shore.transform.position = shoreTarget;
        shoreHeard = heard;

        // Pause rather than Stop keeps the loop's position for when it is heard again.
        if (heard && !shore.isPlaying && shore.clip != null) shore.Play();
        else if (!heard && shore.isPlaying) shore.Pause();
    }

    /// <summary>
    /// The nearest water to the point, within reach. Inside the water it is the surface straight
    /// above or below the point; outside, the nearest point on a shore cell, with the height gap
    /// counted too.
    /// </summary>
    bool Nearest(Vector3 point, float reach, out Vector3 nearest)
    {
        Vector3 local = point - transform.position;
        nearest = new Vector3(point.x, Level, point.z);

        // Inside a painted cell, the target is the surface directly above or below, and it counts
        // only if the vertical gap is within reach.
        if (cells.Contains(CellAt(local))) return Mathf.Abs(local.y) <= reach;

        float bestSqr = reach * reach;
        bool found = false;
        Vector2Int around = CellAt(local);
        // Buckets to search on each side. With reach 40 and cellSize 1, 40/16 = 2.5 rounds up to
        // 3, so 7 by 7 buckets are scanned.
        int range = Mathf.CeilToInt(reach / (cellSize * Bucket));
        int cx = FloorDiv(around.x, Bucket);
        int cz = FloorDiv(around.y, Bucket);

        for (int bx = cx - range; bx <= cx + range; bx++)
        {
            for (int bz = cz - range; bz <= cz + range; bz++)
            {
                if (!shoreCells.TryGetValue(new Vector2Int(bx, bz), out List<Vector2Int> list)) continue;

                foreach (Vector2Int cell in list)
                {
                    // Clamping the point into the cell's square gives that cell's nearest point to
                    // it.
                    float nearX = Mathf.Clamp(local.x, cell.x * cellSize, (cell.x + 1) * cellSize);
                    float nearZ = Mathf.Clamp(local.z, cell.y * cellSize, (cell.y + 1) * cellSize);
                    // The height gap is added, so a listener high above the shore can be out of
                    // reach.
                    float sqr = (nearX - local.x) * (nearX - local.x)
                              + (nearZ - local.z) * (nearZ - local.z)
                              + local.y * local.y;

                    // Starting at reach squared with a strict compare means only cells strictly
                    // within reach are taken.
                    if (sqr < bestSqr)
                    {
                        bestSqr = sqr;
                        found = true;
                        nearest = transform.position + new Vector3(nearX, 0f, nearZ);
                    }
                }
            }
        }

        return found;
    }

    void CheckMovers(Vector3 listener)
    {
        float voiceReach = voice.maxDistance;

        // The local player's own wading plays quieter, since vanilla's water sound already
        // covers some of it.
        if (players && StartOfRound.Instance != null)
        {
            PlayerControllerB self = GameNetworkManager.Instance != null
                                   ? GameNetworkManager.Instance.localPlayerController : null;

            foreach (PlayerControllerB player in StartOfRound.Instance.allPlayerScripts)
            {
                if (player == null || !player.isPlayerControlled || player.isPlayerDead || player.isInsideFactory)
                {
                    continue;
                }

                // A player falling with a fall value below -4 enters without a splash.
                bool doused = (player.isFallingFromJump || player.isFallingNoJump) && player.fallValue < -4f;
                Check(player, player.transform.position,
                      player.gameplayCamera != null ? player.gameplayCamera.transform : null,
                      false, doused, player == self ? ownWadingVolume : 1f, listener, voiceReach);
            }
        }

        if (enemies && RoundManager.Instance != null)
        {
            foreach (EnemyAI enemy in RoundManager.Instance.SpawnedEnemies)
            {
                if (enemy == null || enemy.isEnemyDead || !enemy.isOutside) continue;

                // Every size other than Tiny uses big splashes; an enemy with no type counts as
                // small.
                bool big = enemy.enemyType != null
                        && enemy.enemyType.EnemySize != EnemySize.Tiny;
                Check(enemy, enemy.transform.position, null, big, false, 1f, listener, voiceReach);
            }
        }

        // Forget whoever was not seen in this check, so a mover that comes back starts fresh.
        foreach (KeyValuePair<Component, Mover> entry in movers)
        {
            // Destroyed components show up as null keys and are removed too.
            if (entry.Key == null || !entry.Value.seen) gone.Add(entry.Key);
            entry.Value.seen = false;
        }

        foreach (Component who in gone) movers.Remove(who);
        gone.Clear();
    }

    void Check(Component who, Vector3 feet, Transform head, bool big, bool quietEntry,
               float wadeVolume, Vector3 listener, float reach)
    {
        // A new mover starts with its current wetness, so one first seen already in water does not
        // splash.
        if (!movers.TryGetValue(who, out Mover mover)) movers[who] = mover = new Mover { last = feet, inWater = InWater(feet) };
        mover.seen = true;

        Vector3 step = feet - mover.last;
        step.y = 0f;
        // Horizontal speed only, so sinking or rising is ignored: 0.2 m in one tick is 2 m/s.
        float speed = step.magnitude / Tick;
        mover.last = feet;

        bool wet = InWater(feet);
        // Over 40 m/s, more than 4 m per tick, counts as a teleport and gets no entry or head
        // sound.
        bool teleport = speed > 40f;
        bool nearby = (feet - listener).sqrMagnitude <= reach * reach;
        Vector3 at = new Vector3(feet.x, Level, feet.z);

        // No splash for a quiet entry, such as a player falling in fast.
        if (wet && !mover.inWater && !teleport && nearby && !quietEntry)
        {
            Play(big && bigSplashes.Length > 0 ? bigSplashes : smallSplashes, at, splashVolume);
            // Holds off wading for half a second, so it does not stack on the splash.
            mover.nextWade = Time.time + 0.5f;
        }
        mover.inWater = wet;

        if (wet && nearby && speed > wadeSpeed && Time.time >= mover.nextWade)
        {
            // Louder with speed up to 6 m/s. At 3 m/s the volume is 0.75 of wadeVolume, and a 1 s
            // clip schedules the next wade 0.7 s later. Without a clip, it waits 1 s.
            AudioClip clip = Play(wading, at, wadeVolume * Mathf.Lerp(0.5f, 1f, Mathf.Clamp01(speed / 6f)));
            // Roughly one clip's length, shorter going faster, so it runs into steady wading.
            mover.nextWade = Time.time + (clip != null ? clip.length * Mathf.Lerp(0.9f, 0.5f, Mathf.Clamp01(speed / 6f)) : 1f);
        }

        if (head != null)
        {
            // The head counts as under only when the feet are wet and the head is below the level
            // and over painted water within depth.
            bool under = wet && head.position.y < Level && InWater(head.position);
            // Sounds only on a change, so staying under or above plays nothing.
            if (under != mover.headUnder && nearby && !teleport) Play(under ? headUnder : headUp, at, splashVolume);
            mover.headUnder = under;
        }
    }

    /// <summary>True for a point just on or in the water, within the water's depth.</summary>
    bool InWater(Vector3 point)
    {
        Vector3 local = point - transform.position;
        return local.y < FeetAbove && local.y > -depth && cells.Contains(CellAt(local));
    }

    /// <summary>Plays a random clip at the point, through a copy of the voice, so sounds can overlap.</summary>
    AudioClip Play(AudioClip[] clips, Vector3 at, float volume)
    {
        // Returning null lets the wading timer in Check fall back to one second.
        if (clips.Length == 0 || pool.Length == 0) return null;
        AudioClip clip = clips[Random.Range(0, clips.Length)];
        if (clip == null) return null;

        // If every source is busy, the one at nextVoice is cut off and reused.
        AudioSource source = pool[nextVoice];
        for (int i = 0; i < pool.Length; i++)
        {
            AudioSource candidate = pool[(nextVoice + i) % pool.Length];
            if (!candidate.isPlaying) { source = candidate; break; }
        }

        nextVoice = (Array.IndexOf(pool, source) + 1) % pool.Length;

        source.transform.position = at;
        source.clip = clip;
        // A small random pitch, so repeats of the same clip sound different.
        source.pitch = Random.Range(0.92f, 1.08f);
        source.volume = Mathf.Clamp01(volume);
        source.Play();
        return clip;
    }

    Vector2Int CellAt(Vector3 local)
    {
        // Flooring maps negative coordinates correctly: x = -0.5 with cellSize 1 is cell -1.
        return new Vector2Int(Mathf.FloorToInt(local.x / cellSize), Mathf.FloorToInt(local.z / cellSize));
    }

    static HashSet<Vector2Int> Decode(int[] runs)
    {
        HashSet<Vector2Int> cells = new HashSet<Vector2Int>();
        for (int i = 0; i + 2 < runs.Length; i += 3)
        {
            for (int x = runs[i + 1]; x <= runs[i + 2]; x++) cells.Add(new Vector2Int(x, runs[i]));
        }
        return cells;
    }

    /// <summary>
    /// Integer division that rounds toward negative infinity. With b = 16, -1 gives -1, -16 gives
    /// -1 and -17 gives -2.
    /// </summary>
    static int FloorDiv(int a, int b) => a >= 0 ? a / b : -((-a + b - 1) / b);
}
