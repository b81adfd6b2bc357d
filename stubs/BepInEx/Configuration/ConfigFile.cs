// Stand-in for BepInEx: the plug-in's .cfg file, written with every bound entry and read back at start.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    /// <summary>
    /// Values found in the file when it is opened win over the defaults given to Bind; the file is
    /// written again after every Bind and every change, so it always lists every bound entry.
    /// </summary>
    public sealed class ConfigFile
    {
        private readonly Dictionary<string, string> _fileValues = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            // A missing file is not written here until the first Bind; BepInEx writes it on
            // construction when saveOnInit is true.
            if (File.Exists(configPath))
            {
                Read();
            }
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            // Binding the same section and key again adds a second entry here, so it is written
            // twice; BepInEx returns the entry already bound.
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription ?? new ConfigDescription(""));
            _entries.Add(entry);
            T value = defaultValue;
            // A value that does not parse is dropped for the default, as if the line were missing.
            if (_fileValues.TryGetValue(section + "\n" + key, out string text) && TryParse(text, typeof(T), out object parsed))
            {
                value = (T)parsed;
            }
            // Setting the value clamps it to its range and writes the file.
            entry.Value = value;
            return entry;
        }

        public void Save()
        {
            var sb = new StringBuilder();
            var sections = new SortedSet<string>(StringComparer.Ordinal);
            foreach (ConfigEntryBase entry in _entries)
            {
                sections.Add(entry.Section);
            }
            foreach (string section in sections)
            {
                sb.Append('[').Append(section).Append("]\n");
                foreach (ConfigEntryBase entry in _entries)
                {
                    if (entry.Section != section)
                    {
                        continue;
                    }
                    sb.Append('\n');
                    foreach (string line in entry.Description.Description.Split('\n'))
                    {
                        sb.Append("## ").Append(line.TrimEnd('\r')).Append('\n');
                    }
                    sb.Append("# Setting type: ").Append(entry.SettingType.Name).Append('\n');
                    sb.Append("# Default value: ").Append(ToText(entry.DefaultValue)).Append('\n');
                    if (entry.Description.AcceptableValues != null)
                    {
                        sb.Append(entry.Description.AcceptableValues.ToDescriptionString()).Append('\n');
                    }
                    sb.Append(entry.Key).Append(" = ").Append(ToText(entry.BoxedValue)).Append('\n');
                }
                sb.Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString(), new UTF8Encoding(false));
        }

        private void Read()
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq > 0)
                {
                    _fileValues[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
        }

        /// <summary>Colours are written as RRGGBBAA hex, numbers in the invariant culture.</summary>
        internal static string ToText(object value)
        {
            switch (value)
            {
                case bool b:
                    return b ? "true" : "false";
                case Color c:
                    return Hex(c.r) + Hex(c.g) + Hex(c.b) + Hex(c.a);
                case IFormattable f:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static string Hex(float channel)
        {
            return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f).ToString("X2");
        }

        private static bool TryParse(string text, Type type, out object value)
        {
            value = null;
            try
            {
                if (type.IsEnum)
                {
                    value = Enum.Parse(type, text, true);
                }
                else if (type == typeof(Color))
                {
                    // Only eight hex digits parse here, while BepInEx also accepts the shorter
                    // forms that Unity's ColorUtility.TryParseHtmlString takes.
                    if (text.Length != 8)
                    {
                        return false;
                    }
                    float[] rgba = new float[4];
                    for (int i = 0; i < 4; i++)
                    {
                        rgba[i] = int.Parse(text.Substring(i * 2, 2), NumberStyles.HexNumber) / 255f;
                    }
                    value = new Color(rgba[0], rgba[1], rgba[2], rgba[3]);
                }
                else
                {
                    value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                }
                return true;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidCastException)
            {
                return false;
            }
        }
    }
}
