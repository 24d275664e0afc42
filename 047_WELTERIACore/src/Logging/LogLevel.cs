using System;
using System.Collections.Generic;

namespace WELTERIA.Core.Logging
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error,
    }

    public static class LogLevelExtension
    {
        private static readonly string[] _codes = { "DBG", "NFO", "WRN", "ERR" };

        public static string ToCode(this LogLevel level) => _codes[(int)level];

        /// <summary>
        /// Reads a '+'-joined list of level codes, e.g. "NFO+WRN+ERR".
        /// </summary>
        public static HashSet<LogLevel> ParseCodes(string codes)
        {
            var levels = new HashSet<LogLevel>();
            foreach (var code in codes.Split('+'))
            {
                int index = Array.FindIndex(_codes, c => c.Equals(code.Trim(), StringComparison.OrdinalIgnoreCase));
                if (index >= 0)
                {
                    levels.Add((LogLevel)index);
                }
            }
            return levels;
        }
    }
}
