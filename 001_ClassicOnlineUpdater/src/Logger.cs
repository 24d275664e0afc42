/*
 * Sends each log message to every logger in a shared static registry keyed by name. Each logger
 * filters by its own info, warning and error flags, prefixes a cached millisecond timestamp and
 * the category, and hands the result to its subclass's WriteMessage. The registry lock is held for
 * the whole fan-out, so adding or removing a logger waits for any message in progress. Each
 * instance also locks itself so its own writes do not interleave, and GetLogLineTimestamp reads
 * the prefix back from a written line.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace ClassicOnlineUpdater
{
    abstract class Logger
    {
        /// <summary>
        /// Keyed by name; every static member locks this dictionary before reading or changing it.
        /// </summary>
        private static Dictionary<string, Logger> _loggerDict = new Dictionary<string, Logger>();

        private bool _logInfo;
        private bool _logWarning;
        private bool _logError;

        protected abstract void WriteMessage(string message);

        protected Logger(bool logInfo, bool logWarning, bool logError)
        {
            _logInfo = logInfo;
            _logWarning = logWarning;
            _logError = logError;
        }
        
        public void WriteLogInfo(string message)
        {
            if (_logInfo)
            {
                WriteLogMessage("Info", message);
            }
        }

        public void WriteLogWarning(string message)
        {
            if (_logWarning)
            {
                WriteLogMessage("Warning", message);
            }
        }

        public void WriteLogError(string message)
        {
            if (_logError)
            {
                WriteLogMessage("Error", message);
            }
        }

        /// <summary>
        /// Produces "[timestamp][category] " followed by the message; later lines of a multi-line
        /// message are indented with a tab, and trailing whitespace, including a '\r' from CRLF
        /// input, is trimmed.
        /// </summary>
        private void WriteLogMessage(string category, string message)
        {
            lock (this)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("[{0}][{1}] ", Timestamp, category);
                string[] lines = message.Split('\n');
                if (lines.Length > 0)
                {
                    // Trim on both ends also drops leading spaces of the first line, unlike the
                    // later lines.
                    sb.AppendLine(lines[0].Trim());
                    for (int i = 1; i < lines.Length; i++)
                    {
                        sb.AppendLine("\t" + lines[i].TrimEnd());
                    }
                }
                WriteMessage(sb.ToString());
            }
        }

        /// <summary>
        /// Registering under an existing name replaces the earlier logger.
        /// </summary>
        public static void AddLogger(string name, Logger logger)
        {
            lock (_loggerDict)
            {
                _loggerDict[name] = logger;
            }
        }

        /// <summary>
        /// Removing an unknown name does nothing.
        /// </summary>
        public static void RemoveLogger(string name)
        {
            lock (_loggerDict)
            {
                if (_loggerDict.ContainsKey(name))
                {
                    _loggerDict.Remove(name);
                }
            }
        }

        public static void LogInfo(string message, params object[] args)
        {
            LogInfo(SanitizedFormatString(message, args));
        }

        /// <summary>
        /// Writes happen while the registry lock is held, so a slow WriteMessage delays every other
        /// logging call and registry change.
        /// </summary>
        public static void LogInfo(string message)
        {
            lock (_loggerDict)
            {
                foreach (Logger logger in _loggerDict.Values)
                {
                    logger.WriteLogInfo(message);
                }
            }
        }

        public static void LogWarning(string message, params object[] args)
        {
            LogWarning(SanitizedFormatString(message, args));
        }

        public static void LogWarning(string message)
        {
            lock (_loggerDict)
            {
                foreach (Logger logger in _loggerDict.Values)
                {
                    logger.WriteLogWarning(message);
                }
            }
        }

        public static void LogError(string message, params object[] args)
        {
            LogError(SanitizedFormatString(message, args));
        }

        public static void LogError(string message)
        {
            lock (_loggerDict)
            {
                foreach (Logger logger in _loggerDict.Values)
                {
                    logger.WriteLogError(message);
                }
            }
        }

        /// <summary>
        /// Replaces null entries in the caller's args array in place with "&lt;null&gt;", then
        /// formats; a placeholder index beyond the array still makes string.Format throw
        /// FormatException.
        /// </summary>
        protected static string SanitizedFormatString(string message, object[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == null)
                {
                    args[i] = "<null>";
                }
            }
            return string.Format(message, args);
        }

        /// <summary>
        /// Rebuilds the string only when the current time differs from the cached one at
        /// millisecond resolution, giving the fixed 23-character form YYYY-MM-DD hh:mm:ss.mmm that
        /// GetLogLineTimestamp expects at indexes 1 to 23.
        /// </summary>
        protected static string Timestamp
        {
            get 
            {
                DateTime t = DateTime.Now;
                if (t.Millisecond != _cachedTimestamp.Millisecond ||
                    t.Second != _cachedTimestamp.Second ||
                    t.Minute != _cachedTimestamp.Minute ||
                    t.Hour != _cachedTimestamp.Hour ||
                    t.Day != _cachedTimestamp.Day ||
                    t.Month != _cachedTimestamp.Month ||
                    t.Year != _cachedTimestamp.Year)
                {
                    _cachedTimestamp = t;
                    _cachedTimestampStr = string.Format("{0:d4}-{1:d2}-{2:d2} {3:d2}:{4:d2}:{5:d2}.{6:d3}",
                        _cachedTimestamp.Year,
                        _cachedTimestamp.Month,
                        _cachedTimestamp.Day,
                        _cachedTimestamp.Hour,
                        _cachedTimestamp.Minute,
                        _cachedTimestamp.Second,
                        _cachedTimestamp.Millisecond);
                }
                return _cachedTimestampStr;
            }
        }

        /// <summary>
        /// Parses the bracketed timestamp from a line written by WriteLogMessage after checking
        /// separators at fixed offsets: with '[' at 0, the year is at 1-4, month 6-7, day 9-10,
        /// hour 12-13, minute 15-16, second 18-19, millisecond 21-23 and ']' at 24.
        /// </summary>
        protected static DateTime GetLogLineTimestamp(string logLine)
        {
            try
            {
                if (logLine.Length >= 25 &&
                    logLine[0] == '[' &&
                    logLine[5] == '-' &&
                    logLine[8] == '-' &&
                    logLine[11] == ' ' &&
                    logLine[14] == ':' &&
                    logLine[17] == ':' &&
                    logLine[20] == '.' &&
                    logLine[24] == ']')
                {
                    return new DateTime(
                        Convert.ToInt32(logLine.Substring(1, 4)), // Year
                        Convert.ToInt32(logLine.Substring(6, 2)), // Month
                        Convert.ToInt32(logLine.Substring(9, 2)), // Day
                        Convert.ToInt32(logLine.Substring(12, 2)), // Hour
                        Convert.ToInt32(logLine.Substring(15, 2)), // Minute
                        Convert.ToInt32(logLine.Substring(18, 2)), // Second
                        Convert.ToInt32(logLine.Substring(21, 3))); // Millisecond
                }
            }
            catch
            {
            }
            // Lines that are too short, have separators elsewhere, hold non-digits or contain an
            // out-of-range field all return DateTime.MinValue here rather than throwing.
            return DateTime.MinValue;
        }

        private static DateTime _cachedTimestamp = DateTime.MinValue;
        private static string _cachedTimestampStr = "";
    }
}
