// Stand-in for the BepInEx plug-in loader: the plug-in attributes, BaseUnityPlugin and a config file
// that is really read and written (Key = Value lines under [Section]).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        /// <summary>
        /// Name and Version are dropped in this stub, unlike BepInEx, whose attribute keeps them as
        /// properties.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        /// <summary>
        /// The process name is ignored here, unlike BepInEx, which loads the plug-in only in the
        /// named process.
        /// </summary>
        public BepInProcess(string ProcessName) { }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            Info = new PluginInfo { Metadata = GetType().GetCustomAttribute<BepInPlugin>() };
            Config = new ConfigFile(Path.Combine("BepInEx", "config", Info.Metadata.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<string, string> fileValues = new Dictionary<string, string>();
        readonly Dictionary<string, ConfigEntryBase> entries = new Dictionary<string, ConfigEntryBase>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path))
                return;
            string section = "";
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("["))
                    section = line.Trim('[', ']');
                else if (eq > 0 && !line.StartsWith("#"))
                    fileValues[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string id = section + "." + key;
            if (entries.TryGetValue(id, out var existing))
                return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            if (fileValues.TryGetValue(id, out var text))
                entry.value = Parse<T>(text);
            entries[id] = entry;
            Save();
            return entry;
        }

        static T Parse<T>(string text)
        {
            if (typeof(T) == typeof(KeyboardShortcut))
                return (T)(object)KeyboardShortcut.Deserialize(text);
            if (typeof(T).IsEnum)
                return (T)Enum.Parse(typeof(T), text, true);
            return (T)Convert.ChangeType(text, typeof(T));
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var lines = new List<string>();
            foreach (var group in entries.Values.GroupBy(e => e.Section))
            {
                lines.Add("[" + group.Key + "]");
                foreach (var e in group)
                    lines.AddRange(new[] { "", "## " + e.Description, e.Key + " = " + e.BoxedValue });
                lines.Add("");
            }
            File.WriteAllLines(path, lines);
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; protected set; }
        public string Key { get; protected set; }
        public string Description { get; protected set; }
        public abstract object BoxedValue { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        readonly ConfigFile file;
        internal T value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
        {
            this.file = file;
            Section = section;
            Key = key;
            Description = description;
            value = defaultValue;
        }

        public event EventHandler SettingChanged;

        public override object BoxedValue => value;

        public T Value
        {
            get => value;
            // This stub saves and raises SettingChanged on every set, even of an equal value,
            // where BepInEx returns early when the value is unchanged.
            set
            {
                this.value = value;
                file.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public struct KeyboardShortcut
    {
        public KeyCode MainKey { get; }
        public KeyCode[] Modifiers { get; }

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            Modifiers = modifiers;
        }

        /// <summary>
        /// IsDown here does not check that no other modifier key is held, as BepInEx's
        /// KeyboardShortcut does.
        /// </summary>
        public bool IsDown() => Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);

        public override string ToString() => string.Join(" + ", new[] { MainKey }.Concat(Modifiers));

        public static KeyboardShortcut Deserialize(string text)
        {
            var keys = text.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim(), true)).ToArray();
            return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }
    }
}
