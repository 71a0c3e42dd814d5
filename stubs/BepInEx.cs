/*
 * Stand-in for BepInEx 5, the plug-in loader, which NuGet does not serve here: a small working
 * replacement for what the plug-in calls. A plug-in gets its logger and its settings file
 * BepInEx/config/<GUID>.cfg (under the working folder, the game's folder) from its [BepInPlugin]
 * when it is created. Settings are read by key, clamped to their range, and every bound entry is
 * written back, so a first start creates the file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    /// <summary>
    /// Each plug-in gets a console logger and a settings file that every Bind rewrites; unlike
    /// BepInEx, which also writes a header, a setting-type line per entry and the entries it read
    /// but no one bound, this stub writes only the entries bound in this run.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public Version Version { get; } = new(Version);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency(string DependencyGUID, BepInDependency.DependencyFlags Flags) : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public string DependencyGUID { get; } = DependencyGUID;
        public DependencyFlags Flags { get; } = Flags;
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>()
                ?? throw new InvalidOperationException(GetType() + " has no [BepInPlugin]");
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Writes each line to the console, as BepInEx's console does.</summary>
    public class ManualLogSource(string sourceName)
    {
        public string SourceName { get; } = sourceName;
        public void LogInfo(object data) => Log("Info   ", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogDebug(object data) => Log("Debug  ", data);
        private void Log(string level, object data) => Console.WriteLine($"[{level}:{SourceName,10}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile(string configPath)
    {
        public string ConfigFilePath { get; } = configPath;
        private readonly List<ConfigEntryBase> entries = [];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            if (entries.FirstOrDefault(e => e.Section == section && e.Key == key) is ConfigEntry<T> bound)
                return bound;
            var entry = new ConfigEntry<T>(section, key, defaultValue, configDescription);
            if (Read(section, key) is string text)
            {
                try
                {
                    entry.Value = (T)(typeof(T).IsEnum
                        ? Enum.Parse(typeof(T), text, true)
                        : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture))!;
                }
                catch (Exception e) when (e is FormatException or ArgumentException or OverflowException)
                {
                    // A value that does not parse leaves the default, as BepInEx does.
                }
            }
            entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>The values that the file held when it was opened, by (section, key).</summary>
        private readonly Dictionary<(string, string), string> held = Load(configPath);

        private string? Read(string section, string key) => held.GetValueOrDefault((section, key));

        private static Dictionary<(string, string), string> Load(string path)
        {
            var values = new Dictionary<(string, string), string>();
            string section = "";
            foreach (string raw in File.Exists(path) ? File.ReadAllLines(path) : [])
            {
                string line = raw.Trim();
                if (line.StartsWith('[') && line.EndsWith(']'))
                    section = line[1..^1].Trim();
                else if (!line.StartsWith('#') && line.IndexOf('=') is int equals and > 0)
                    values[(section, line[..equals].Trim())] = line[(equals + 1)..].Trim();
            }
            return values;
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath)!);
            using var writer = new StreamWriter(ConfigFilePath);
            foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(e => e.Section))
            {
                writer.WriteLine($"[{section.Key}]");
                writer.WriteLine();
                foreach (ConfigEntryBase entry in section)
                {
                    writer.WriteLine("## " + entry.Description.Description);
                    writer.WriteLine($"# Default value: {entry.DefaultValue}");
                    if (entry.Description.AcceptableValues != null)
                        writer.WriteLine("# Acceptable values: " + entry.Description.AcceptableValues);
                    writer.WriteLine($"{entry.Key} = {Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture)}");
                    writer.WriteLine();
                }
            }
        }
    }

    public abstract class ConfigEntryBase(string section, string key, object? defaultValue, ConfigDescription description)
    {
        public string Section { get; } = section;
        public string Key { get; } = key;
        public object? DefaultValue { get; } = defaultValue;
        public ConfigDescription Description { get; } = description;
        public abstract object? BoxedValue { get; }
    }

    public sealed class ConfigEntry<T>(string section, string key, T defaultValue, ConfigDescription description)
        : ConfigEntryBase(section, key, defaultValue, description)
    {
        private T value = defaultValue;

        /// <summary>Kept within the entry's acceptable values.</summary>
        public T Value
        {
            get => value;
            // This setter only clamps the value. BepInEx also raises SettingChanged and, with
            // SaveOnConfigSet on by default, saves the file. This stub fires no event and leaves
            // the file as the last Bind wrote it.
            set => this.value = Description.AcceptableValues is { } range ? (T)range.Clamp(value!) : value;
        }

        public override object? BoxedValue => value;
    }

    public class ConfigDescription(string description, AcceptableValueBase? acceptableValues = null)
    {
        public string Description { get; } = description;
        public AcceptableValueBase? AcceptableValues { get; } = acceptableValues;
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; } = minValue;
        public T MaxValue { get; } = maxValue;

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

        public override string ToString() => $"From {MinValue} to {MaxValue}";
    }
}
