// Stand-in for BepInEx, the plugin loader that hosts LootBox in the game: the plugin attribute and
// base class, the config file and the log, with only the members that LootBox and its host call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
    }

    public static class Paths
    {
        // Set by the host: the game's BepInEx/config folder.
        public static string ConfigPath { get; set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Info = new PluginInfo { Metadata = GetType().GetCustomAttribute<BepInPlugin>() };
            Logger = new ManualLogSource(Info.Metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, Info.Metadata.GUID + ".cfg"));
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level}: {SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        /// <summary>
        /// acceptableValues and tags are dropped here, so no bound value is checked or clamped,
        /// whereas in BepInEx an acceptable range or list limits the value.
        /// </summary>
        public ConfigDescription(string description, object acceptableValues = null, params object[] tags) => Description = description;

        public string Description { get; }
    }

    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here only stores it; in BepInEx the setter raises SettingChanged and saves
        /// the file when SaveOnConfigSet is on.
        /// </summary>
        public T Value { get; set; }
    }

    // A "[Section]" header, then "Key = Value" lines, each under its "## description".
    public class ConfigFile
    {
        private readonly string configPath;
        private readonly Dictionary<string, string> valuesInFile = new();
        private readonly List<(string Section, string Key, string Description, Func<object> Value)> entries = new();

        public ConfigFile(string configPath)
        {
            this.configPath = configPath;
            if (!File.Exists(configPath))
                return;

            string section = string.Empty;
            foreach (string rawLine in File.ReadAllLines(configPath))
            {
                string line = rawLine.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith('[') && line.EndsWith(']'))
                    section = line[1..^1];
                else if (eq > 0 && !line.StartsWith('#'))
                    valuesInFile[section + "/" + line[..eq].Trim()] = line[(eq + 1)..].Trim();
            }
        }

        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>
        /// Each call here adds a new entry and a new line in the saved file, even for a section and
        /// key already bound; BepInEx returns the existing entry instead.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            ConfigEntry<T> entry = new ConfigEntry<T> { Value = defaultValue };
            if (valuesInFile.TryGetValue(section + "/" + key, out string text))
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);

            entries.Add((section, key, configDescription?.Description, () => entry.Value));
            if (SaveOnConfigSet)
                Save();
            return entry;
        }

        public void Save()
        {
            StringBuilder text = new StringBuilder();
            foreach (var section in entries.GroupBy(e => e.Section))
            {
                text.Append('[').Append(section.Key).AppendLine("]").AppendLine();
                foreach (var entry in section)
                    text.AppendLine("## " + entry.Description)
                        .AppendLine(entry.Key + " = " + Convert.ToString(entry.Value(), CultureInfo.InvariantCulture))
                        .AppendLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(configPath));
            File.WriteAllText(configPath, text.ToString());
        }
    }
}
