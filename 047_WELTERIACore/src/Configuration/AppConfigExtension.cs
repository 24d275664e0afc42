namespace WELTERIA.Core.Configuration
{
    /// <summary>
    /// The settings every WELTERIA program shares, by key.
    /// </summary>
    public static class AppConfigExtension
    {
        public const string DefaultBasePathKey = "WELTERIA.DefaultBasePath";
        public const string LogFileTypesKey = "WELTERIA.LogFileTypes";
        public const string LogFilepathKey = "WELTERIA.LogFilepath";

        public static string GetDefaultBasePathOrDefault(this AppConfig config, string defaultValue) =>
            config.GetExpandedValueOrDefault(DefaultBasePathKey, defaultValue);

        public static string GetLogFileTypesOrDefault(this AppConfig config, string defaultValue) =>
            config.GetExpandedValueOrDefault(LogFileTypesKey, defaultValue);

        public static string GetLogFilepathOrDefault(this AppConfig config, string defaultValue) =>
            config.GetExpandedValueOrDefault(LogFilepathKey, defaultValue);
    }
}
