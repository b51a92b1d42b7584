// Stand-in for BepInEx 5, the mod loader: the plugin attributes, BaseUnityPlugin with the Logger
// and Config that the loader hands each plugin, the config file and the log source. Plain code
// written from what the plugin calls; it is not the loader.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }

        public string Name { get; }

        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID)
        {
            this.DependencyGUID = DependencyGUID;
        }

        public string DependencyGUID { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>Logger and Config come from the plugin's own BepInPlugin attribute.</summary>
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            // The path is relative to the working directory; BepInEx puts the file under its
            // Paths.ConfigPath.
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"), true);
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data) => Log("Info", data);

        public void LogWarning(object data) => Log("Warning", data);

        public void LogError(object data) => Log("Error", data);

        /// <summary>One console line per message, with its level and source.</summary>
        private void Log(string level, object data)
        {
            // Writes straight to the console. BepInEx's ManualLogSource instead raises a LogEvent,
            // which its listeners, such as the console listener, pick up.
            Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
        }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// Reads the file (when it exists) once, and writes every bound setting with its description
    /// at each Bind, so that a user can edit it.
    /// </summary>
    public sealed class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> read = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            path = Path.GetFullPath(configPath);
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string text = line.Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    section = text.Substring(1, text.Length - 2);
                }
                else if (!text.StartsWith("#") && text.Contains("="))
                {
                    int split = text.IndexOf('=');
                    read[section + "." + text.Substring(0, split).Trim()] = text.Substring(split + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T>(section, key, defaultValue, description);
            if (read.TryGetValue(section + "." + key, out string value))
            {
                entry.Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }

            // Binding the same section and key twice adds a second entry and writes the key twice
            // here, whereas BepInEx returns the entry already bound.
            entries.Add(entry);
            Save();
            return entry;
        }

        private void Save()
        {
            StringBuilder text = new StringBuilder();
            foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(entry => entry.Section))
            {
                text.AppendLine("[" + section.Key + "]").AppendLine();
                foreach (ConfigEntryBase entry in section)
                {
                    text.AppendLine("## " + entry.Description);
                    text.AppendLine("# Default value: " + Convert.ToString(entry.DefaultValue, CultureInfo.InvariantCulture));
                    text.AppendLine(entry.Key + " = " + Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture)).AppendLine();
                }
            }

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(string section, string key, object defaultValue, string description)
        {
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            Description = description;
        }

        public string Section { get; }

        public string Key { get; }

        public object DefaultValue { get; }

        public string Description { get; }

        public abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        internal ConfigEntry(string section, string key, T defaultValue, string description) : base(section, key, defaultValue, description)
        {
            Value = defaultValue;
        }

        /// <summary>
        /// A plain property: setting it neither saves the file nor raises SettingChanged, unlike
        /// BepInEx's ConfigEntry.
        /// </summary>
        public T Value { get; set; }

        public override object BoxedValue => Value;
    }
}
