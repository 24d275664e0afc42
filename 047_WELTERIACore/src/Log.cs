using System;
using System.Collections.Generic;
using WELTERIA.Core.Logging;

namespace WELTERIA.Core
{
    /// <summary>
    /// Root log: hands each line to every logger added; lines written after Dispose are dropped.
    /// </summary>
    public class Log : ILog, IDisposable
    {
        private readonly List<ILogger> _loggers = new List<ILogger>();
        private bool _disposed;

        public ILog Root => this;

        public void AddLogger(ILogger logger)
        {
            lock (_loggers)
            {
                _loggers.Add(logger);
            }
        }

        public ILog CreateSubLog(string name) => new SubLog(this, name);

        public ILog CreateSubLog<T>() => CreateSubLog(typeof(T).Name);

        public void Debug(string message) => Write(LogLevel.Debug, null, message);

        public void Info(string message) => Write(LogLevel.Info, null, message);

        public void Warning(string message) => Write(LogLevel.Warning, null, message);

        public void Error(string message) => Write(LogLevel.Error, null, message);

        public void Dispose()
        {
            lock (_loggers)
            {
                _disposed = true;
                foreach (var logger in _loggers)
                {
                    try { logger.Dispose(); } catch { }
                }
                _loggers.Clear();
            }
        }

        internal void Write(LogLevel level, string name, string message)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level.ToCode()}] {(name != null ? "[" + name + "] " : "")}{message}";
            lock (_loggers)
            {
                if (_disposed)
                {
                    return;
                }
                foreach (var logger in _loggers)
                {
                    try { logger.Write(level, line); } catch { }
                }
            }
        }

        private class SubLog : ILog
        {
            private readonly Log _root;
            private readonly string _name;

            public SubLog(Log root, string name)
            {
                _root = root;
                _name = name;
            }

            public ILog Root => _root;

            public ILog CreateSubLog(string name) => new SubLog(_root, _name + "/" + name);

            public ILog CreateSubLog<T>() => CreateSubLog(typeof(T).Name);

            public void Debug(string message) => _root.Write(LogLevel.Debug, _name, message);

            public void Info(string message) => _root.Write(LogLevel.Info, _name, message);

            public void Warning(string message) => _root.Write(LogLevel.Warning, _name, message);

            public void Error(string message) => _root.Write(LogLevel.Error, _name, message);
        }
    }
}
