// Plain stand-in for the BepInEx plugin loader: its attributes, BaseUnityPlugin with a logger and
// a config file, and a loader that starts plugins. Not BepInEx.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1 }
        public string DependencyGUID;
        /// <summary>
        /// The Flags argument is dropped here, so Chainloader skips a missing hard dependency and
        /// still loads the plugin, while BepInEx keeps the flags and does not load a plugin whose
        /// hard dependency is missing.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags) { this.DependencyGUID = DependencyGUID; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin meta = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"));
        }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }

    public class PluginInfo
    {
        public BaseUnityPlugin Instance { get; internal set; }
    }

    /// <summary>The host part sets where the plugins' settings live.</summary>
    public static class Paths
    {
        public static string ConfigPath;
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>Starts each plugin type on the host object, each after the plugins it depends on.</summary>
        public static void Start(GameObject host, params Type[] plugins)
        {
            foreach (Type t in plugins) Load(host, t, plugins);
        }

        private static void Load(GameObject host, Type type, Type[] plugins)
        {
            string guid = type.GetCustomAttribute<BepInPlugin>().GUID;
            if (PluginInfos.ContainsKey(guid)) return;
            foreach (BepInDependency dep in type.GetCustomAttributes<BepInDependency>())
                foreach (Type d in plugins.Where(p => p.GetCustomAttribute<BepInPlugin>().GUID == dep.DependencyGUID)) Load(host, d, plugins);
            var info = new PluginInfo();
            PluginInfos[guid] = info;
            info.Instance = (BaseUnityPlugin)host.AddComponent(type);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string source;
        public ManualLogSource(string sourceName) { source = sourceName; }
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{source}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public bool Equals(ConfigDefinition other) => other != null && other.Section == Section && other.Key == Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => (Section + "\n" + Key).GetHashCode();
    }

    public abstract class ConfigEntryBase
    {
        internal abstract string Text { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile file;
        private T value;
        internal ConfigEntry(ConfigFile file, T value) { this.file = file; this.value = value; }
        /// <summary>Setting the value writes the file back.</summary>
        public T Value { get => value; set { this.value = value; file.Save(); } }
        internal override string Text => Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>A plugin's settings file: [Section] headers and "Key = value" lines.</summary>
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<ConfigDefinition, string> written = new Dictionary<ConfigDefinition, string>();
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (eq > 0 && !line.StartsWith("#")) written[new ConfigDefinition(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public ICollection<ConfigDefinition> Keys => entries.Keys;
        public ConfigEntryBase this[ConfigDefinition key] => entries[key];

        /// <summary>Takes the value written in the file when there is one, else the default.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var def = new ConfigDefinition(section, key);
            // Unlike BepInEx, binding the same section and key a second time makes a new entry
            // instead of returning the one already bound, and the description is never written.
            // Text from the file goes through Convert.ChangeType, which cannot read an enum
            // setting that BepInEx's own converter handles.
            T value = written.TryGetValue(def, out string text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
            var entry = new ConfigEntry<T>(this, value);
            entries[def] = entry;
            Save();
            return entry;
        }

        internal void Save()
        {
            foreach (var e in entries) written[e.Key] = e.Value.Text;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, written.GroupBy(w => w.Key.Section)
                .SelectMany(g => new[] { "[" + g.Key + "]" }.Concat(g.Select(w => w.Key.Key + " = " + w.Value)).Append("")));
        }
    }
}
