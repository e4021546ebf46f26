/*
 * Small working replacement for BepInEx, the plug-in loader: the plug-in base class, its
 * BepInPlugin and BepInDependency attributes, the config folder, the config file (read at start,
 * written after every Bind in BepInEx's layout) and the log source (lines printed in BepInEx's
 * look, and raised as an event so tests can watch them).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    /// <summary>Folders the loader uses.</summary>
    public static class Paths
    {
        /// <summary>Folder of the plug-ins' config files; the host sets it to "BepInEx/config" under the working folder.</summary>
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    /// <summary>Names a plug-in class: its unique id, display name and version.</summary>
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

    /// <summary>Says that a plug-in needs (or can use) another plug-in. Recorded only; nothing is checked.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }

        public DependencyFlags Flags { get; }
    }

    /// <summary>
    /// Base of a plug-in. The constructor reads the class's BepInPlugin attribute and makes the
    /// plug-in's log source (named after the plug-in) and its config file ("GUID.cfg" in the config
    /// folder). The loader adds the plug-in as a component, so Awake is the plug-in's own.
    /// </summary>
    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            if (metadata == null)
            {
                throw new InvalidOperationException("Plug-in type " + GetType().FullName + " has no BepInPlugin attribute.");
            }
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), metadata);
        }

        /// <summary>The plug-in's log source, named after the plug-in.</summary>
        protected ManualLogSource Logger { get; }

        /// <summary>The plug-in's config file.</summary>
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    /// <summary>How serious a log line is.</summary>
    public enum LogLevel
    {
        Fatal,
        Error,
        Warning,
        Message,
        Info,
        Debug
    }

    /// <summary>A named log source. Each line goes to the console as "[Level  :Source] message".</summary>
    public class ManualLogSource
    {
        /// <summary>Raised for every line written by any source, with the level, source name and message.</summary>
        public static event Action<LogLevel, string, string> Logged;

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        /// <summary>Writes one line at the given level and raises Logged.</summary>
        public void Log(LogLevel level, object data)
        {
            string message = data?.ToString() ?? "";
            Console.Out.WriteLine($"[{level,-7}:{SourceName}] {message}");
            Logged?.Invoke(level, SourceName, message);
        }

        public void LogError(object data) => Log(LogLevel.Error, data);

        public void LogWarning(object data) => Log(LogLevel.Warning, data);

        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// A plug-in's settings file. On construction it reads the saved "Key = value" lines under each
    /// [Section] as raw strings. Bind makes an entry whose value is the saved one when it parses,
    /// else the default; after each Bind, and each change of a value, the file is written again.
    /// </summary>
    public class ConfigFile
    {
        private readonly BepInPlugin owner;
        private readonly Dictionary<(string Section, string Key), ConfigEntryBase> entries = new Dictionary<(string, string), ConfigEntryBase>();
        private readonly List<ConfigEntryBase> bindOrder = new List<ConfigEntryBase>();
        /// <summary>Raw values read from the file, in file order.</summary>
        private readonly List<(string Section, string Key, string Value)> saved = new List<(string, string, string)>();

        /// <summary>Reads the file at the path if there is one; the owner's name, version and GUID go in the file's header.</summary>
        public ConfigFile(string configPath, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            owner = ownerMetadata;
            if (File.Exists(ConfigFilePath))
            {
                Read();
            }
        }

        /// <summary>Full path of the file.</summary>
        public string ConfigFilePath { get; }

        /// <summary>
        /// The entry for section and key; made on the first call, the same entry on later calls.
        /// Supported types: float, int, bool and string.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (entries.TryGetValue((section, key), out ConfigEntryBase existing))
            {
                if (existing is ConfigEntry<T> same)
                {
                    return same;
                }
                throw new InvalidOperationException($"Setting [{section}] {key} is already bound as {existing.SettingType.Name}.");
            }
            if (!ConfigEntryBase.IsSupported(typeof(T)))
            {
                throw new NotSupportedException("Settings of type " + typeof(T).Name + " are not supported.");
            }
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            int savedIndex = saved.FindIndex(s => s.Section == section && s.Key == key);
            if (savedIndex >= 0 && ConfigEntryBase.TryParse(saved[savedIndex].Value, typeof(T), out object parsed))
            {
                entry.SetQuietly((T)parsed);
            }
            entries[(section, key)] = entry;
            bindOrder.Add(entry);
            Save();
            return entry;
        }

        /// <summary>
        /// Writes the file: the header, then each section with its bound entries in bind order,
        /// followed by saved lines that were never bound, kept as they were.
        /// </summary>
        public void Save()
        {
            StringBuilder text = new StringBuilder();
            if (owner != null)
            {
                text.AppendLine($"## Settings file was created by plugin {owner.Name} v{owner.Version}");
                text.AppendLine($"## Plugin GUID: {owner.GUID}");
                text.AppendLine();
            }
            List<string> sections = bindOrder.Select(e => e.Section).Concat(saved.Select(s => s.Section)).Distinct().ToList();
            foreach (string section in sections)
            {
                text.AppendLine($"[{section}]");
                text.AppendLine();
                foreach (ConfigEntryBase entry in bindOrder.Where(e => e.Section == section))
                {
                    foreach (string line in (entry.Description ?? "").Split('\n'))
                    {
                        text.AppendLine("## " + line.TrimEnd('\r'));
                    }
                    text.AppendLine("# Setting type: " + entry.SettingType.Name);
                    text.AppendLine("# Default value: " + ConfigEntryBase.Format(entry.DefaultValueObject));
                    text.AppendLine($"{entry.Key} = {ConfigEntryBase.Format(entry.BoxedValue)}");
                    text.AppendLine();
                }
                foreach ((string Section, string Key, string Value) unbound in saved.Where(s => s.Section == section && !entries.ContainsKey((s.Section, s.Key))))
                {
                    text.AppendLine($"{unbound.Key} = {unbound.Value}");
                    text.AppendLine();
                }
            }
            string folder = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        /// <summary>Keeps every "Key = value" line under its [Section] as a raw string; comments and blank lines are skipped.</summary>
        private void Read()
        {
            string section = "";
            foreach (string rawLine in File.ReadAllLines(ConfigFilePath))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int equals = line.IndexOf('=');
                if (equals <= 0)
                {
                    continue;
                }
                string key = line.Substring(0, equals).Trim();
                string value = line.Substring(equals + 1).Trim();
                saved.RemoveAll(s => s.Section == section && s.Key == key);
                saved.Add((section, key, value));
            }
        }
    }

    /// <summary>What every config entry has, whatever its type; also the value text conversions.</summary>
    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, string section, string key, Type settingType, string description)
        {
            ConfigFile = configFile;
            Section = section;
            Key = key;
            SettingType = settingType;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }

        public string Section { get; }

        public string Key { get; }

        public Type SettingType { get; }

        public string Description { get; }

        /// <summary>The current value, boxed.</summary>
        public abstract object BoxedValue { get; }

        /// <summary>The default value, boxed.</summary>
        public abstract object DefaultValueObject { get; }

        internal static bool IsSupported(Type type)
        {
            return type == typeof(float) || type == typeof(int) || type == typeof(bool) || type == typeof(string);
        }

        /// <summary>A value as written in the file: invariant culture, bools as true/false.</summary>
        internal static string Format(object value)
        {
            switch (value)
            {
                case null:
                    return "";
                case bool flag:
                    return flag ? "true" : "false";
                case float number:
                    return number.ToString(CultureInfo.InvariantCulture);
                case int number:
                    return number.ToString(CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        /// <summary>Reads a saved raw string as the given type; false when it does not parse.</summary>
        internal static bool TryParse(string raw, Type type, out object value)
        {
            value = null;
            if (type == typeof(string))
            {
                value = raw;
                return true;
            }
            if (type == typeof(float) && float.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out float single))
            {
                value = single;
                return true;
            }
            if (type == typeof(int) && int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out int integer))
            {
                value = integer;
                return true;
            }
            if (type == typeof(bool) && bool.TryParse(raw, out bool flag))
            {
                value = flag;
                return true;
            }
            return false;
        }
    }

    /// <summary>One setting of a config file. Setting Value writes the file.</summary>
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(ConfigFile configFile, string section, string key, T defaultValue, string description)
            : base(configFile, section, key, typeof(T), description)
        {
            DefaultValue = defaultValue;
            value = defaultValue;
        }

        public T DefaultValue { get; }

        public T Value
        {
            get => value;
            set
            {
                this.value = value;
                ConfigFile.Save();
            }
        }

        public override object BoxedValue => value;

        public override object DefaultValueObject => DefaultValue;

        /// <summary>Sets the value without writing the file (used while binding).</summary>
        internal void SetQuietly(T newValue)
        {
            value = newValue;
        }
    }
}

namespace BepInEx.Bootstrap
{
    /// <summary>Loads plug-ins: each class with a BepInPlugin attribute becomes a component of one manager object, so its Awake runs.</summary>
    public static class Chainloader
    {
        public static System.Collections.Generic.List<BaseUnityPlugin> LoadPlugins(System.Reflection.Assembly assembly)
        {
            UnityEngine.GameObject manager = new UnityEngine.GameObject("BepInEx_Manager");
            System.Collections.Generic.List<BaseUnityPlugin> plugins = new System.Collections.Generic.List<BaseUnityPlugin>();
            foreach (Type type in assembly.GetTypes())
            {
                if (typeof(BaseUnityPlugin).IsAssignableFrom(type) && !type.IsAbstract && type.GetCustomAttributes(typeof(BepInPlugin), false).Length > 0)
                {
                    plugins.Add((BaseUnityPlugin)manager.AddComponent(type));
                }
            }
            return plugins;
        }
    }
}
