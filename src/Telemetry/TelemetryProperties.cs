/*
 * Holds the shared string names that telemetry calls use for event names and property keys, as
 * static fields.
 */
namespace reddit_for_blind.Telemetry
{
    public static class PropertyNames
    {
        public static string IsDebug = "IsDebug";
        public static string DurationMinutes = "DurationMinutes";
    }

    public static class EventNames
    {
        public static string Startup = "startup";
        public static string Shutdown = "shutdown";
        public static string DownloadComplete = "downloadComplete";
        public static string UpdateAvailable = "updateAvailable";
    }
}
