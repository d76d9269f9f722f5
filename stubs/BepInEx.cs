// Stand-in for BepInEx, the plugin loader that hosts this plugin in the game. It holds only the
// members that src/ calls: the plugin's metadata, its log and its settings file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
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
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2,
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public class PluginInfo
    {
        public string Location { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(metadata.Name);
            Info = new PluginInfo { Location = GetType().Assembly.Location };
            // The path here is relative to the working directory and a missing file is never
            // created, whereas BepInEx places it under the game's BepInEx/config folder and writes
            // each bound setting, with its default, to it.
            Config = new ConfigFile(Path.Combine("BepInEx", "config", metadata.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.WriteLine("[" + level.PadRight(7) + ": " + SourceName + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    // Reads the plugin's .cfg file: [Section] headers, "Key = Value" lines and # comments. A setting
    // the file does not give, or gives in a form its type or its acceptable values refuse, keeps
    // its default.
    public class ConfigFile
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public ConfigFile(string configPath)
        {
            if (!File.Exists(configPath))
            {
                return;
            }
            string section = "";
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith("#") && equals > 0)
                {
                    values[section + "." + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // Each call builds a new entry, so binding one section and key twice gives two
            // unlinked entries here, whereas BepInEx hands back the entry already bound.
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (values.TryGetValue(section + "." + key, out string text))
            {
                try
                {
                    var value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                    // A parsed value outside the acceptable values leaves the default here,
                    // whereas BepInEx clamps it, which for an AcceptableValueList means taking the
                    // list's first value.
                    if (configDescription.AcceptableValues?.IsValid(value) != false)
                    {
                        entry.Value = value;
                    }
                }
                catch (FormatException)
                {
                }
            }
            return entry;
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract bool IsValid(object value);
    }

    public class AcceptableValueList<T> : AcceptableValueBase
    {
        private readonly T[] acceptableValues;

        public AcceptableValueList(params T[] acceptableValues)
        {
            this.acceptableValues = acceptableValues;
        }

        public override bool IsValid(object value) => value is T v && Array.IndexOf(acceptableValues, v) >= 0;
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }
}
