// Stand-in for BepInEx: written from this mod's calls, not the library itself.
using System;
using System.Collections.Generic;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        public string ConfigFilePath;
        readonly Dictionary<(string, string), object> entries = new Dictionary<(string, string), object>();
        public ConfigFile(string configPath, bool saveOnInit) { ConfigFilePath = configPath; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (entries.TryGetValue((section, key), out var e)) return (ConfigEntry<T>)e;
            var entry = new ConfigEntry<T>(section, key, defaultValue, description);
            entries[(section, key)] = entry;
            return entry;
        }
    }

    public class ConfigEntry<T>
    {
        public readonly string Section, Key, Description;
        public readonly T DefaultValue;
        T value;
        public event EventHandler SettingChanged;

        public ConfigEntry(string section, string key, T defaultValue, string description)
        {
            Section = section; Key = key; Description = description; DefaultValue = value = defaultValue;
        }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
