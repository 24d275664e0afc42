using WELTERIA.Core;

namespace WELTERIA.Client.VFP
{
    /// <summary>
    /// This class is just an adapter for VFP, using it in the managed code!
    /// </summary>
    internal class VfpLogger : IVfpLogger
    {
        private readonly ILog _log;

        public VfpLogger(ILog log) { _log = log; }

        /// <summary>
        /// The sub-logger gets a new wrapper around the child log and keeps no link back to this
        /// one.
        /// </summary>
        public IVfpLogger CreateSubLogger(string subLoggerName) => new VfpLogger(_log.CreateSubLog(subLoggerName));

        public void LogDebug(string message) => _log.Debug(message);

        public void LogInfo(string message) => _log.Info(message);

        public void LogWarning(string message) => _log.Warning(message);

        public void LogError(string message) => _log.Error(message);
    }
}
