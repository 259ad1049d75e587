// Stand-in for BepInEx: written from this mod's calls, not the library itself.
using System;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string SourceName;
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        /// <summary>
        /// Only prints to console; BepInEx dispatches to log listeners.
        /// </summary>
        void Log(string level, object data) => Console.WriteLine("[" + level.PadRight(7) + ":" + SourceName + "] " + data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogMessage(object data) => Log("Message", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
    }
}
