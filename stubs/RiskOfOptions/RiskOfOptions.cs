// Stand-in for RiskOfOptions: written from this mod's calls, not the library itself.
using System.Collections.Generic;
using BepInEx.Configuration;
using RiskOfOptions.Options;
using UnityEngine;

namespace RiskOfOptions
{
    public static class ModSettingsManager
    {
        public static Sprite modIcon;
        public static readonly List<BaseOption> options = new List<BaseOption>();
        public static void SetModIcon(Sprite iconSprite) => modIcon = iconSprite;
        /// <summary>
        /// This only stores the option, whereas RiskOfOptions builds a settings-menu entry from it.
        /// </summary>
        public static void AddOption(BaseOption option) => options.Add(option);
    }
}

namespace RiskOfOptions.Options
{
    public abstract class BaseOption { }

    public class CheckBoxOption : BaseOption
    {
        public readonly ConfigEntry<bool> configEntry;
        public CheckBoxOption(ConfigEntry<bool> configEntry) { this.configEntry = configEntry; }
    }
}
