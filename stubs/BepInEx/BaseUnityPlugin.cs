// Stand-in for BepInEx: written from this mod's calls, not the library itself.
using System;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            // A type without BepInPlugin falls back to its name here; BepInEx throws.
            var meta = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(meta?.Name ?? GetType().Name);
            Config = new ConfigFile("BepInEx/config/" + (meta?.GUID ?? GetType().Name) + ".cfg", true);
            if (meta != null) Chainloader.PluginInfos[meta.GUID] = new PluginInfo { Metadata = meta, Instance = this };
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata;
        public BaseUnityPlugin Instance;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name;
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags] public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        /// <summary>
        /// Arguments are dropped; BepInEx uses them to order and require plugins.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static readonly System.Collections.Generic.Dictionary<string, PluginInfo> PluginInfos = new System.Collections.Generic.Dictionary<string, PluginInfo>();
    }
}
