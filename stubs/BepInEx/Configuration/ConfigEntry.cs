// Stand-in for BepInEx: a bound setting, its description and the range that clamps it.
using System;
using System.Globalization;

namespace BepInEx.Configuration
{
    /// <summary>
    /// The untyped view of an entry, which the file uses to write every entry alike.
    /// </summary>
    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, string section, string key, Type settingType,
            object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Section = section;
            Key = key;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, string section, string key, T defaultValue, ConfigDescription description)
            : base(configFile, section, key, typeof(T), defaultValue, description)
        {
            _value = defaultValue;
        }

        /// <summary>Setting a value clamps it to the entry's range and saves the file.</summary>
        public T Value
        {
            get { return _value; }
            set
            {
                // Each set saves here, even when the value is unchanged; BepInEx skips an
                // unchanged value and saves only while SaveOnConfigSet is on.
                _value = Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
                ConfigFile.Save();
            }
        }

        public override object BoxedValue
        {
            get { return _value; }
        }
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            // A null description becomes empty here, while BepInEx throws ArgumentNullException.
            Description = description ?? "";
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);

        /// <summary>The comment line written above the entry in the file.</summary>
        public abstract string ToDescriptionString();
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            // This stub accepts any pair, while BepInEx throws unless the minimum is below the
            // maximum.
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0)
            {
                return MinValue;
            }
            return MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        }

        public override string ToDescriptionString()
        {
            return "# Acceptable value range: From " + Convert.ToString(MinValue, CultureInfo.InvariantCulture)
                   + " to " + Convert.ToString(MaxValue, CultureInfo.InvariantCulture);
        }
    }
}
