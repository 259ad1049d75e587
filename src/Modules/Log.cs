using BepInEx.Logging;

namespace ShadowTheHedgehog
{
    public static class Log
    {
        private static ManualLogSource logSource;

        public static void Init(ManualLogSource source)
        {
            logSource = source;
        }

        // Messages and infos follow the EnableLogs setting once the config is read; warnings and errors always show.
        private static bool Verbose => Modules.Config.EnableLogs() == null || Modules.Config.EnableLogs().Value;

        public static void Message(object data)
        {
            if (Verbose) logSource?.LogMessage(data);
        }

        public static void Info(object data)
        {
            if (Verbose) logSource?.LogInfo(data);
        }

        public static void Warning(object data)
        {
            logSource?.LogWarning(data);
        }

        public static void Error(object data)
        {
            logSource?.LogError(data);
        }
    }
}
