using System;
using System.IO;
using System.Reflection;

namespace BRIRITOR.SelriLix.BRIRITORLogger
{
    /// <summary>
    /// Daily error and activity logs in the Logs folder next to the service.
    /// </summary>
    public static class ServiceLogger
    {
        public enum LogType { ErrorLog, ActivityLog }

        public enum SelriLixEventID { Backup, Success }

        private static readonly object _lock = new object();

        public static string LogFolder
        {
            get { return Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath), "Logs"); }
        }

        public static void InsertErrorLog(string source, string message)
        {
            WriteLog(LogType.ErrorLog, source + " : " + message);
        }

        public static void InsertActivityLog(SelriLixEventID eventID, string item, string message)
        {
            WriteLog(LogType.ActivityLog, eventID + " : " + item + " : " + message);
        }

        /// <summary>
        /// Remove log files of this type older than 7 days.
        /// </summary>
        public static void RemoveOldLogFile(LogType logType)
        {
            if (!Directory.Exists(LogFolder))
                return;
            foreach (string file in Directory.GetFiles(LogFolder, logType + "_*.log"))
            {
                if (File.GetLastWriteTime(file) < DateTime.Today.AddDays(-7))
                    File.Delete(file);
            }
        }

        private static void WriteLog(LogType logType, string text)
        {
            lock (_lock)
            {
                Directory.CreateDirectory(LogFolder);
                string file = Path.Combine(LogFolder, logType + "_" + DateTime.Today.ToString("yyyyMMdd") + ".log");
                File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
            }
        }
    }
}
