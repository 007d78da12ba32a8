// Stand-in for the mod loader, BepInEx, which can't be had here: the plugin attribute, the plugin
// base class and its settings file, with only what the plugin calls. Loading the plugin is the
// host's part (example/).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    /// <summary>
    /// Marks the plugin's class; the GUID names its settings file.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }

        /// <summary>
        /// Name and Version are dropped here; the BepInEx attribute keeps both as properties.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>
        /// BepInEx/config/GUID.cfg under the working directory, which is the game's folder.
        /// </summary>
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.GetFullPath(Path.Combine("BepInEx", "config", info.GUID + ".cfg")));
        }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// The settings file: "[Section]" lines, then "Key = value" lines, "#" starts a comment. Bind
    /// reads a key's value from the file when it is there, and rewrites the file with every bound
    /// setting.
    /// </summary>
    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<(string, string), string> fileValues = new Dictionary<(string, string), string>();
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path))
            {
                return;
            }
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                }
                else if (!line.StartsWith("#") && equals > 0)
                {
                    fileValues[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue)
        {
            return Bind(new ConfigDefinition(section, key), defaultValue);
        }

        public ConfigEntry<T> Bind<T>(ConfigDefinition definition, T defaultValue, ConfigDescription description = null)
        {
            var bound = entries.Find(e => e.Definition.Section == definition.Section && e.Definition.Key == definition.Key);
            if (bound != null)
            {
                return (ConfigEntry<T>)bound;
            }
            var entry = new ConfigEntry<T> { Definition = definition, Description = description };
            entry.Value = fileValues.TryGetValue((definition.Section, definition.Key), out string text)
                ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue;
            entries.Add(entry);
            Save();
            return entry;
        }

        void Save()
        {
            var text = new StringBuilder();
            foreach (var section in entries.GroupBy(e => e.Definition.Section))
            {
                text.AppendLine("[" + section.Key + "]").AppendLine();
                foreach (ConfigEntryBase entry in section)
                {
                    if (entry.Description != null)
                    {
                        // BepInEx writes descriptions after "## " and adds lines for the setting's
                        // type and default value; this stub writes one "# " line.
                        text.AppendLine("# " + entry.Description.Description);
                    }
                    text.AppendLine(entry.Definition.Key + " = " + Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture)).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; set; }
        public ConfigDescription Description { get; set; }
        public abstract object BoxedValue { get; }
    }

    /// <summary>
    /// A value set outside the description's acceptable range is clamped into it.
    /// </summary>
    public class ConfigEntry<T> : ConfigEntryBase
    {
        T value;

        public T Value
        {
            get { return value; }
            // Setting Value here neither rewrites the file nor raises a change event, unlike
            // BepInEx, which raises SettingChanged and, with SaveOnConfigSet on as by default,
            // saves the file.
            set { this.value = Description?.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value); }
        }

        public override object BoxedValue => value;
    }

    public class ConfigDefinition
    {
        public string Section { get; }
        public string Key { get; }

        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        readonly T min, max;

        /// <summary>
        /// There is no check on the bounds here; BepInEx's range throws an ArgumentException when
        /// min is not below max.
        /// </summary>
        public AcceptableValueRange(T min, T max)
        {
            this.min = min;
            this.max = max;
        }

        public override object Clamp(object value)
        {
            var v = (T)value;
            return v.CompareTo(min) < 0 ? min : v.CompareTo(max) > 0 ? max : v;
        }
    }
}
