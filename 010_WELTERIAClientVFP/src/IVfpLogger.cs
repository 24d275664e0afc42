namespace WELTERIA.Client.VFP
{
    /// <summary>
    /// Levels map one to one onto the underlying log; sub-loggers are named children of this
    /// logger.
    /// </summary>
    public interface IVfpLogger
    {
        IVfpLogger CreateSubLogger(string subLoggerName);

        /// <summary>
        /// Logs message with debug level.
        /// </summary>
        void LogDebug(string message);

        /// <summary>
        /// Logs message with informational level.
        /// </summary>
        void LogInfo(string message);

        /// <summary>
        /// Logs message with warning level.
        /// </summary>
        void LogWarning(string message);

        /// <summary>
        /// Logs message with error level.
        /// </summary>
        void LogError(string message);
    }
}
