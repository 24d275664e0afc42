using System;

namespace WELTERIA.Core.Logging
{
    /// <summary>
    /// A destination for formatted log lines.
    /// </summary>
    public interface ILogger : IDisposable
    {
        void Write(LogLevel level, string line);
    }
}
