// Stand-in for BepInEx.Configuration: settings bound to a .cfg file (plug-in loader, small replacement).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigDefinition(string section, string key)
    {
        public string Section { get; } = section;
        public string Key { get; } = key;
    }

    public class ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
    {
        public string Description { get; } = description;
        public AcceptableValueBase AcceptableValues { get; } = acceptableValues;
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    /// <summary>
    /// BepInEx throws when the minimum is not below the maximum; this stub accepts any pair.
    /// </summary>
    public class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; } = minValue;
        public T MaxValue { get; } = maxValue;
        public override object Clamp(object value) => MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        public override string ToDescriptionString() => FormattableString.Invariant($"# Acceptable value range: From {MinValue} to {MaxValue}");
    }

    public abstract class ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type type, object defaultValue, ConfigDescription description)
    {
        public ConfigFile ConfigFile { get; } = file;
        public ConfigDefinition Definition { get; } = definition;
        public ConfigDescription Description { get; } = description;
        public Type SettingType { get; } = type;
        public object DefaultValue { get; } = defaultValue;
        /// <summary>The file's own value while a server's is in force (set by ServerSync), else null.</summary>
        internal string Kept;
        public abstract object BoxedValue { get; set; }
        public string GetSerializedValue() => Convert.ToString(BoxedValue, CultureInfo.InvariantCulture);
        /// <summary>
        /// A value that cannot be converted throws here; BepInEx logs a warning and keeps the old
        /// value.
        /// </summary>
        public void SetSerializedValue(string value) => BoxedValue = Convert.ChangeType(value, SettingType, CultureInfo.InvariantCulture);
    }

    /// <summary>A setting; a changed Value is clamped, saved to the file and raises SettingChanged.</summary>
    public sealed class ConfigEntry<T>(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
        : ConfigEntryBase(file, definition, typeof(T), defaultValue, description)
    {
        T _value = defaultValue;
        public event EventHandler SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                if (Description.AcceptableValues != null) value = (T)Description.AcceptableValues.Clamp(value);
                if (Equals(_value, value)) return;
                _value = value;
                ConfigFile.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    /// <summary>Settings read from and written to the .cfg file at configPath, in the order they were bound.</summary>
    public class ConfigFile
    {
        readonly List<ConfigEntryBase> _entries = new();
        readonly Dictionary<(string, string), string> _read = new();
        public string ConfigFilePath { get; }

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0) _read[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntryBase this[string section, string key] => _entries.Find(e => e.Definition.Section == section && e.Definition.Key == key);

        /// <summary>
        /// Binding a section and key that is already bound adds a second entry here; BepInEx
        /// returns the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, configDescription ?? new ConfigDescription(""));
            if (_read.TryGetValue((section, key), out string value)) entry.SetSerializedValue(value);
            _entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            var sb = new StringBuilder();
            foreach (var section in _entries.GroupBy(e => e.Definition.Section))
            {
                sb.AppendLine($"[{section.Key}]").AppendLine();
                foreach (ConfigEntryBase e in section)
                {
                    sb.AppendLine("## " + e.Description.Description).AppendLine("# Setting type: " + e.SettingType.Name)
                        .AppendLine("# Default value: " + Convert.ToString(e.DefaultValue, CultureInfo.InvariantCulture));
                    if (e.Description.AcceptableValues != null) sb.AppendLine(e.Description.AcceptableValues.ToDescriptionString());
                    sb.AppendLine(e.Definition.Key + " = " + (e.Kept ?? e.GetSerializedValue())).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }
}
