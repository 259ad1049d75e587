// Stand-in for BepInEx: written from this mod's calls, not the library itself.
using System;
using System.Collections.Generic;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly Dictionary<(string, string), object> entries = new Dictionary<(string, string), object>();
        /// <summary>
        /// Reads and writes no file here, unlike BepInEx, which keeps entries on disk at this path.
        /// </summary>
        public ConfigFile(string configPath, bool saveOnInit) { }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (entries.TryGetValue((section, key), out var e)) return (ConfigEntry<T>)e;
            var entry = new ConfigEntry<T>(defaultValue);
            entries[(section, key)] = entry;
            return entry;
        }
    }

    public class ConfigEntry<T>
    {
        T value;
        public event EventHandler SettingChanged;

        public ConfigEntry(T defaultValue) { value = defaultValue; }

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
