using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using WELTERIA.Core.Logging;

namespace WELTERIA.Core.Loggers
{
    /// <summary>
    /// Appends the lines of the chosen levels to a file whose path is a format pattern filled with
    /// the current time, e.g. "Log-{0:yyyyMMdd}.txt" gives one file per day.
    /// </summary>
    public class FileLogger : ILogger
    {
        private static readonly Encoding _utf8EncodingWithoutBOM = new UTF8Encoding(false);

        private readonly string _filepathFormat;
        private readonly HashSet<LogLevel> _levels;

        public FileLogger(string filepathFormat, HashSet<LogLevel> levels)
        {
            _filepathFormat = filepathFormat;
            _levels = levels;
        }

        public void Write(LogLevel level, string line)
        {
            if (_levels.Contains(level))
            {
                lock (this)
                {
                    var filepath = string.Format(_filepathFormat, DateTime.Now);
                    var folderPath = Path.GetDirectoryName(filepath);
                    if (!string.IsNullOrEmpty(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }
                    File.AppendAllText(filepath, line + Environment.NewLine, _utf8EncodingWithoutBOM);
                }
            }
        }

        public void Dispose() { }

        public class Factory
        {
            /// <summary>
            /// Takes "path>types", e.g. "C:\Logs\Log-{0:yyyyMMdd}.txt>NFO+WRN+ERR"; without
            /// "&gt;types" every level is written.
            /// </summary>
            public FileLogger Create(string args)
            {
                int separatorIndex = args.LastIndexOf('>');
                return separatorIndex < 0
                    ? new FileLogger(args.Trim(), new HashSet<LogLevel>((LogLevel[])Enum.GetValues(typeof(LogLevel))))
                    : new FileLogger(args.Substring(0, separatorIndex).Trim(), LogLevelExtension.ParseCodes(args.Substring(separatorIndex + 1)));
            }
        }
    }
}
