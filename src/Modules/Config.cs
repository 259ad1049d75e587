/*
 * Binds the mod's boolean settings to the plugin's BepInEx config file and gives access to each
 * entry through a method. ReadConfig needs ShadowTheHedgehogPlugin.instance to be set. Until
 * ReadConfig runs, every accessor returns null, and Log treats null as logging turned on. Each
 * setting defaults to false, and once the cfg file holds a value, that value wins over the
 * default. The accessors return the entry itself, so callers that read Value see changes made
 * while the game runs.
 */
using BepInEx.Configuration;

namespace ShadowTheHedgehog.Modules
{
    public static class Config
    {
        private static ConfigEntry<bool> keyPressHomingAttack;
        private static ConfigEntry<bool> forceUnlockParry;
        private static ConfigEntry<bool> forceUnlockMastery;
        private static ConfigEntry<bool> forceUnlockUninhibited;
        private static ConfigEntry<bool> forceUnlockFalseSonSkin;
        private static ConfigEntry<bool> forceUnlockSolusSkin;
        private static ConfigEntry<bool> enableLogs;

        public static void ReadConfig()
        {
            ConfigFile config = ShadowTheHedgehogPlugin.instance.Config;
            // Section and key together identify an entry. Renaming either one creates a new entry
            // at its default and leaves the old saved value unread.
            keyPressHomingAttack = config.Bind("Controls", "Key Press Homing Attack", false, "The homing attack starts only on a fresh press of the primary, not while it is held.");
            forceUnlockParry = config.Bind("Unlocks", "Force Unlock Locked and Loaded", false, "Unlocks Locked and Loaded without its achievement.");
            forceUnlockMastery = config.Bind("Unlocks", "Force Unlock Mastery Skin", false, "Unlocks the mastery skin without its achievement.");
            forceUnlockUninhibited = config.Bind("Unlocks", "Force Unlock Uninhibited", false, "Unlocks Uninhibited without its achievement.");
            forceUnlockFalseSonSkin = config.Bind("Unlocks", "Force Unlock False Son Skin", false, "Unlocks the False Son skin without its achievement.");
            forceUnlockSolusSkin = config.Bind("Unlocks", "Force Unlock Solus Skin", false, "Unlocks the Solus skin without its achievement.");
            enableLogs = config.Bind("Debug", "Enable Logs", false, "Writes the mod's informational messages to the log. Warnings and errors are always written.");
        }

        public static ConfigEntry<bool> KeyPressHomingAttack() => keyPressHomingAttack;
        public static ConfigEntry<bool> ForceUnlockParry() => forceUnlockParry;
        public static ConfigEntry<bool> ForceUnlockMastery() => forceUnlockMastery;
        public static ConfigEntry<bool> ForceUnlockUninhibited() => forceUnlockUninhibited;
        public static ConfigEntry<bool> ForceUnlockFalseSonSkin() => forceUnlockFalseSonSkin;
        public static ConfigEntry<bool> ForceUnlockSolusSkin() => forceUnlockSolusSkin;
        public static ConfigEntry<bool> EnableLogs() => enableLogs;
    }
}
