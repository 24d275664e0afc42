/*
 * Writes leveled log lines to dated files through one private FileLogger, which is built during
 * static initialization of Log. Each public call is checked against the levels named in the
 * LogTypes setting and queued under a lock. A background thread later swaps the queue out and
 * appends it to one file per calendar day, and a second background thread deletes log files
 * outside the retention window once a day. Uninitialize disposes the logger, which wakes the
 * writer, waits for it to flush what is queued and turns every later call into a no-op. Write
 * failures in the writer thread go to the Windows event log.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BRIRITOR.Common.OnlineUpdate.UpdateCore
{
    public static class Log
    {
        #region Public Methods
        /// <summary>
        /// No work is done here; the logger is created by the static field initializer, not by this
        /// call.
        /// </summary>
        public static void Initialize()
        {
        }
        /// <summary>
        /// Blocks until the writer thread has written out whatever was queued, then drops the
        /// reference so later Info, Warning, Error and Verbose calls discard their messages.
        /// </summary>
        public static void Uninitialize()
        {
            if (_logger != null)
            {
                _logger.Dispose();
                _logger = null;
            }
        }
        public static void Info(string message)
        {
            if (_logger != null)
                _logger.Write(FileLogger.LogType.Info, message);
        }
        /// <summary>
        /// The text is formatted before the level filter is checked. A format string that does not
        /// match args throws FormatException here, on the caller's thread, and not in the writer
        /// thread.
        /// </summary>
        public static void Info(string format, params object[] args)
        {
            Info(string.Format(format, args));
        }
        public static void Warning(string message)
        {
            if (_logger != null)
                _logger.Write(FileLogger.LogType.Warning, message);
        }
        public static void Warning(string format, params object[] args)
        {
            Warning(string.Format(format, args));
        }
        public static void Error(string message)
        {
            if (_logger != null)
                _logger.Write(FileLogger.LogType.Error, message);
        }
        public static void Error(string format, params object[] args)
        {
            Error(string.Format(format, args));
        }
        public static void Verbose(string message)
        {
            if (_logger != null)
                _logger.Write(FileLogger.LogType.Verbose, message);
        }
        public static void Verbose(string format, params object[] args)
        {
            Verbose(string.Format(format, args));
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Registers the event source under the Application log if it is missing, then writes the
        /// entry. Both steps swallow every exception, so reporting a logging failure never throws
        /// to the caller, and a failed registration does not stop the write from being tried.
        /// </summary>
        private static void WriteToEventLog(System.Diagnostics.EventLogEntryType type, string message)
        {
            try
            {
                if (!System.Diagnostics.EventLog.SourceExists(EVENT_SOURCE_NAME))
                    System.Diagnostics.EventLog.CreateEventSource(EVENT_SOURCE_NAME, "Application");
            }
            catch { }
            
            try { System.Diagnostics.EventLog.WriteEntry(EVENT_SOURCE_NAME, message, type); }
            catch { }
        }
        #endregion

        #region Private Fields
        private const string EVENT_SOURCE_NAME = "Fabrikam BRIRITOR Update Service";
        /// <summary>
        /// Created during static initialization of Log, so reading the configuration, starting both
        /// background threads and the event log entry all happen before the first log call returns.
        /// </summary>
        private static FileLogger _logger = new FileLogger();
        #endregion

        #region Private Static Class
        /// <summary>
        /// Owns the level mask, the pending queue and the two background threads; callers only
        /// enqueue, and all file writing happens on the writer thread.
        /// </summary>
        private class FileLogger : IDisposable
        {
            #region Public Constructor
            public FileLogger()
            {
                // LogTypes lists levels separated by ',', '|' or '+', matched case-insensitively;
                // for example "Info|Error" gives Info | Error = 0x05. Tokens are compared whole,
                // so unknown names and tokens with surrounding spaces add nothing.
                string logTypes = System.Configuration.ConfigurationManager.AppSettings["LogTypes"];
                if (logTypes == null)
                    logTypes = string.Empty;
                string[] logTypeArray = logTypes.Split(',', '|', '+');
                foreach (var type in logTypeArray)
                {
                    if (type.Equals("Info", StringComparison.InvariantCultureIgnoreCase))
                        _logType |= LogType.Info;
                    else if (type.Equals("Warning", StringComparison.InvariantCultureIgnoreCase))
                        _logType |= LogType.Warning;
                    else if (type.Equals("Error", StringComparison.InvariantCultureIgnoreCase))
                        _logType |= LogType.Error;
                    else if (type.Equals("Verbose", StringComparison.InvariantCultureIgnoreCase))
                        _logType |= LogType.Verbose;
                }
                // An empty, missing or wholly unrecognised setting falls back to Error only, so
                // the mask is never None.
                if (_logType == LogType.None)
                    _logType |= LogType.Error;

                // The default log path is the executable path with its extension changed to .log,
                // for example C:\App\Svc.exe gives C:\App\Svc.log.
                string appFilepath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
                appFilepath = Path.ChangeExtension(appFilepath, ".log");
                string logFilepath = System.Configuration.ConfigurationManager.AppSettings["LogFilepath"];
                // LogFilepath may override the directory, the file name or both. A missing
                // directory uses the executable's, a relative one is resolved against the
                // executable's directory, and a missing file name uses the executable's name.
                if (string.IsNullOrEmpty(logFilepath))
                    logFilepath = appFilepath;
                string directoryPath = Path.GetDirectoryName(logFilepath);
                if (string.IsNullOrEmpty(directoryPath))
                    directoryPath = Path.GetDirectoryName(appFilepath);
                else if (!Path.IsPathRooted(directoryPath))
                    directoryPath = Path.Combine(Path.GetDirectoryName(appFilepath), directoryPath);
                string filename = Path.GetFileName(logFilepath);
                if (string.IsNullOrEmpty(filename))
                    filename = Path.GetFileName(appFilepath);
                // Inserts a date placeholder before the extension, so Svc.log becomes
                // Svc.{0:d4}{1:d2}{2:d2}.log, and formatting it with year, month and day gives one
                // file per day named Svc.yyyyMMdd.log. CleanOldLogThread depends on this exact
                // shape.
                filename = Path.GetFileNameWithoutExtension(filename) + ".{0:d4}{1:d2}{2:d2}" + Path.GetExtension(filename);
                // Environment variables are expanded once, after the directory and the file name
                // have been combined.
                _filepathFormat = Environment.ExpandEnvironmentVariables(Path.Combine(directoryPath, filename));

                // Background threads do not keep the process alive, so entries still queued when
                // the process exits without Uninitialize are not written.
                _thread = new System.Threading.Thread(new System.Threading.ThreadStart(WorkerThread));
                _thread.Name = "UpdateLogThread";
                _thread.IsBackground = true;
                _thread.Start();

                // A missing or non-numeric LogRetainDays makes int.Parse throw, which leaves the
                // default of 30. Values out of range are clamped later by the cleaner thread.
                try { _logRetainDays = int.Parse(System.Configuration.ConfigurationManager.AppSettings["LogRetainDays"]); }
                catch { }
                (new System.Threading.Thread(new System.Threading.ThreadStart(CleanOldLogThread)) { Name = "UpdateOldLogCleanerThread", IsBackground = true }).Start();

                Log.WriteToEventLog(System.Diagnostics.EventLogEntryType.Information, "UpdateFileLogger instantiated on AppDomain " + AppDomain.CurrentDomain.FriendlyName + " in process " + Path.GetFileName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + ".");
            }
            #endregion

            #region Public Properties
            [Flags]
            public enum LogType : int
            {
                None = 0x00,
                Info = 0x01,
                Warning = 0x02,
                Error = 0x04,
                Verbose = 0x08
            }
            #endregion

            #region Public Methods
            /// <summary>
            /// Can be called from any thread. Entries outside the configured mask are dropped
            /// before any locking. The event is set after the entry is queued, so the writer it
            /// wakes finds that entry.
            /// </summary>
            public void Write(LogType logType, string message)
            {
                if ((_logType & logType) == 0)
                    return;

                lock (_resourceLock)
                    _logEntryList.Enqueue(new LogEntry(logType, message));
                _threadEventLogEntryAdded.Set();
            }
            /// <summary>
            /// Clearing _thread first is the stop signal: the worker, once woken, stops waiting,
            /// drains the queue and exits when it finds the queue empty, and Join blocks until that
            /// flush ends. A second call sees null and returns.
            /// </summary>
            public void Dispose()
            {
                System.Threading.Thread thread = _thread;
                if (thread != null)
                {
                    _thread = null;
                    _threadEventLogEntryAdded.Set();
                    thread.Join();
                }
            }
            #endregion

            #region Private Methods
            /// <summary>
            /// Loops until disposed: waits for a signal, takes the whole pending queue and appends
            /// its entries to the dated files, retrying on IO errors.
            /// </summary>
            private void WorkerThread()
            {
                try
                {
                    while (true)
                    {
                        if (_thread != null)
                        {
                            _threadEventLogEntryAdded.WaitOne();
                            // Reset comes before the queue is swapped. A Set from an entry queued
                            // after this point leaves the event signaled for the next pass, and an
                            // entry queued just before it is still picked up by the swap below.
                            _threadEventLogEntryAdded.Reset();
                        }
                        Queue<LogEntry> copiedLogEntryList = null;
                        lock (_resourceLock)
                        {
                            if (_logEntryList.Count > 0)
                            {
                                // Swapping in a fresh queue keeps the lock short: disk writes use
                                // the copied queue while callers keep enqueueing into the new one.
                                copiedLogEntryList = _logEntryList;
                                _logEntryList = new Queue<LogEntry>();
                            }
                            else if (_thread == null)
                            {
                                // The loop ends only once disposal has been requested and nothing
                                // remains queued, so the last entries are written before Join
                                // returns.
                                break;
                            }
                        }

                        if (copiedLogEntryList != null)
                        {
                            // Up to 100 attempts with 200 ms sleeps between them, about 19.8
                            // seconds of waiting in all, for example while another process holds
                            // the file. Entries leave the copied queue only after being handed to
                            // the writer, so a retry resumes with the entries still in it.
                            for (int fileIOAttempts = 1; fileIOAttempts <= 100; fileIOAttempts++)
                            {
                                try
                                {
                                    while (copiedLogEntryList.Count > 0)
                                    {
                                        // Consecutive entries that share a date go to one open
                                        // file. An entry dated the next day ends the inner loop,
                                        // which closes that file and opens the next day's.
                                        DateTime logDate = copiedLogEntryList.Peek().LogTime.Date;
                                        using (FileStream stream = File.Open(string.Format(_filepathFormat, logDate.Year, logDate.Month, logDate.Day), FileMode.Append, FileAccess.Write))
                                        {
                                            using (StreamWriter writer = new StreamWriter(stream))
                                            {
                                                while (copiedLogEntryList.Count > 0)
                                                {
                                                    LogEntry logEntry = copiedLogEntryList.Peek();
                                                    if (logDate != logEntry.LogTime.Date)
                                                        break;
                                                    logEntry.WriteLog(writer);
                                                    copiedLogEntryList.Dequeue();
                                                }
                                            }
                                        }
                                    }
                                    break;  // Normal exit
                                }
                                catch (IOException ex)
                                {
                                    // Once disposal has started no retries are made. On that
                                    // failure, or on the 100th, the error goes to the event log
                                    // and the entries left in this batch are not written.
                                    if ((fileIOAttempts < 100) && (_thread != null))
                                        System.Threading.Thread.Sleep(200);
                                    else
                                    {
                                        Log.WriteToEventLog(System.Diagnostics.EventLogEntryType.Error, ex.ToString());
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception other than IOException ends the writer thread after being
                    // reported to the event log.
                    Log.WriteToEventLog(System.Diagnostics.EventLogEntryType.Error, ex.ToString());
                }
            }
            /// <summary>
            /// Once per day, deletes files in the log directory that match the dated name pattern
            /// but fall outside today and the previous _logRetainDays days. Any exception ends the
            /// thread silently.
            /// </summary>
            private void CleanOldLogThread()
            {
                try
                {
                    while (true)
                    {
                        // Build current list and save them to a dictionary
                        if (_logRetainDays < 0)
                            _logRetainDays = 0;
                        else if (_logRetainDays > 365)
                            _logRetainDays = 365;
                        DateTime oldest = DateTime.Now.Date;
                        Dictionary<string, object> curLogList = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
                        // Keeps _logRetainDays + 1 names, today plus that many earlier days, so 30
                        // keeps 31 files and 0 keeps only today's.
                        for (int i = 0; i <= _logRetainDays; i++)
                        {
                            DateTime now = oldest.AddDays(-i);
                            curLogList[string.Format(_filepathFormat, now.Year, now.Month, now.Day)] = null;
                        }
                        // Compare the list with actual file
                        string fileFormat = Path.GetFileName(_filepathFormat);
                        // Replaces the date placeholder with eight '?' wildcards, for example
                        // Svc.{0:d4}{1:d2}{2:d2}.log gives Svc.????????.log, so only files with
                        // this log's base name and extension are considered.
                        string searchPattern = fileFormat.Substring(0, fileFormat.LastIndexOf("{0:d4}")) + "????????" + Path.GetExtension(_filepathFormat);
                        foreach (var logFile in Directory.GetFiles(Path.GetDirectoryName(_filepathFormat), searchPattern))
                        {
                            // Matching ignores case because the dictionary uses a case-insensitive
                            // comparer, and the names it keeps are built from the same format as
                            // the names written.
                            if (!curLogList.ContainsKey(logFile))
                            {
                                try { File.Delete(logFile); }
                                catch { }
                                // The deletion is reported through this logger's own queue, so the
                                // message only appears when Verbose is enabled.
                                Write(LogType.Verbose, "[FileLogger] Deleted old log file: " + logFile);
                            }
                        }

                        // Sleep till next day
                        DateTime next = oldest.AddDays(1).Date;
                        DateTime now2 = DateTime.Now;
                        // Sleeps until the local midnight after the date this pass started on. If
                        // that moment has already passed, the next pass runs at once.
                        if (next > now2)
                            System.Threading.Thread.Sleep(next - now2);
                    }
                }
                catch
                { }
            }
            #endregion
            
            #region Private Fields
            /// <summary>
            /// Maps each single level to the bracketed tag written after the timestamp.
            /// </summary>
            private static Dictionary<LogType, string> _logTypeSignatureLut;
            static FileLogger()
            {
                _logTypeSignatureLut = new Dictionary<LogType, string>();
                _logTypeSignatureLut[LogType.Info] = "[INFO]";
                _logTypeSignatureLut[LogType.Warning] = "[WARNING]";
                _logTypeSignatureLut[LogType.Error] = "[ERROR]";
                _logTypeSignatureLut[LogType.Verbose] = "[VERBOSE]";
            }
            /// <summary>
            /// Produces a fixed 25-character stamp of the form [yyyy-MM-dd HH:mm:ss.fff] from the
            /// given time's fields.
            /// </summary>
            private static string GetTimeStampSignature(DateTime now)
            {
                return string.Format("[{0:d4}-{1:d2}-{2:d2} {3:d2}:{4:d2}:{5:d2}.{6:d3}]", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Millisecond);
            }
            /// <summary>
            /// Any value not in the table, such as None or a combination of flags, is written as
            /// [UNKNOWN].
            /// </summary>
            private static string GetLogTypeSignature(LogType logType)
            {
                if (_logTypeSignatureLut.ContainsKey(logType))
                    return _logTypeSignatureLut[logType];
                return "[UNKNOWN]";
            }
            /// <summary>
            /// Composite format with placeholders for year, month and day, filled in by both the
            /// writer and the cleaner.
            /// </summary>
            private string _filepathFormat;
            private LogType _logType = LogType.None;
            /// <summary>
            /// Non-null while running. Dispose sets it to null from another thread, and volatile
            /// makes the worker see that change.
            /// </summary>
            private volatile System.Threading.Thread _thread;
            private Queue<LogEntry> _logEntryList = new Queue<LogEntry>();
            /// <summary>
            /// Number of days kept besides today. It is read from LogRetainDays and clamped to
            /// 0..365 by the cleaner.
            /// </summary>
            private int _logRetainDays = 30;
            /// <summary>
            /// Manual-reset, so it stays signaled until the worker resets it, and several Writes
            /// between passes lead to a single wake-up.
            /// </summary>
            private System.Threading.ManualResetEvent _threadEventLogEntryAdded = new System.Threading.ManualResetEvent(false);
            /// <summary>
            /// Guards _logEntryList, including the swap in WorkerThread.
            /// </summary>
            private object _resourceLock = new object();
            #endregion
            
            #region Private Classes
            /// <summary>
            /// One queued message. Its time is taken when Write is called, so the entry lands in
            /// the file for the day it was logged, not the day it is written.
            /// </summary>
            private class LogEntry
            {
                #region Public Constructor
                public LogEntry(LogType logType, string message)
                {
                    _logTime = DateTime.Now;
                    _logType = logType;
                    _message = message;
                }
                #endregion

                #region Public Properties
                public DateTime LogTime
                {
                    get { return _logTime; }
                }
                public LogType LogType
                {
                    get { return _logType; }
                }
                #endregion

                #region Public Methods
                /// <summary>
                /// Writes the first line after the timestamp and the level tag, then indents each
                /// further line with spaces of the same width, for example 25 + 6 for "[INFO]" + 1
                /// = 32 spaces. An empty message writes no line at all.
                /// </summary>
                public void WriteLog(StreamWriter writer)
                {
                    using (StringReader reader = new StringReader(_message))
                    {
                        string line = reader.ReadLine();
                        if (line != null)
                        {
                            string timeStampSignature = GetTimeStampSignature(_logTime);
                            string logTypeSignature = GetLogTypeSignature(_logType);
                            string subsequentLinePrefix = null;

                            writer.Write(timeStampSignature);
                            writer.Write(logTypeSignature);
                            writer.Write(' ');
                            writer.WriteLine(line);
                            while ((line = reader.ReadLine()) != null)
                            {
                                if (subsequentLinePrefix == null)
                                {
                                    int prefixLen = timeStampSignature.Length + logTypeSignature.Length + 1;
                                    System.Text.StringBuilder builder = new System.Text.StringBuilder();
                                    for (int i = 0; i < prefixLen; i++)
                                        builder.Append(' ');
                                    subsequentLinePrefix = builder.ToString();
                                }
                                writer.Write(subsequentLinePrefix);
                                writer.WriteLine(line);
                            }
                        }
                    }
                }
                #endregion

                #region Private Fields
                private DateTime _logTime;
                private LogType _logType;
                private string _message;
                #endregion
            }
            #endregion
        }
        #endregion
    }
}
