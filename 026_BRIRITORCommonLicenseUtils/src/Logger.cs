/*
 * Writes timestamped text lines to a size-capped log file through a background thread, with one
 * shared instance per resolved file path. CreateLogger looks up or builds an instance in a static
 * table, and the static LogInfo, LogWarning and LogError forward to whichever instance
 * SetDefaultLogger chose. Each Info, Warning or Error call that passes the instance's type mask
 * appends a formatted line to an in-memory queue and signals the writer thread. That thread swaps
 * the queue out and hands it to a nested LogWriter, which appends to the file and trims it when it
 * grows too long. Dispose stops the thread after a final flush and removes the instance from the
 * table and from the default slot.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Text;
using System.Threading;

namespace BRIRITOR.Common.LicenseUtils
{
  public class Logger : IDisposable
  {
    /// <summary>
    /// Levels are bits that can be combined with |, and an instance logs a level only when that bit
    /// is set in its _logType.
    /// </summary>
    [Flags]
    public enum LogType
    {
      None = 0,
      Info = 1 << 0,
      Warning = 1 << 1,
      Error = 1 << 2,
    }

    /// <summary>
    /// Read without a lock by the static Log methods, but written only while holding the _loggerLut
    /// lock.
    /// </summary>
    private static Logger _defaultLogger = null;
    /// <summary>
    /// Keyed by absolute file path, so callers naming the same file share one instance and one
    /// writer thread. The dictionary object also serves as the lock for both static fields.
    /// </summary>
    private static Dictionary<string, Logger> _loggerLut = new Dictionary<string, Logger>();

    public static Logger CreateLogger(LogType logType, string logFilepath, int logFileMaxChar, Encoding logEncoding)
    {
      lock (_loggerLut)
      {
        // Relative paths resolve against the executing assembly's directory rather than the
        // working directory, and the resolved path becomes the table key.
        if (!Path.IsPathRooted(logFilepath))
        {
          logFilepath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), logFilepath);
        }

        if (!_loggerLut.ContainsKey(logFilepath))
        {
          _loggerLut.Add(logFilepath, new Logger(logType, logFilepath, logFileMaxChar, logEncoding));
        }
        else
        {
          // An existing instance keeps its original size limit and encoding, and only its mask
          // widens. For example, a first call with Info and a second with Error give one instance
          // that logs Info|Error.
          _loggerLut[logFilepath].AddLogType(logType);
        }

        return _loggerLut[logFilepath];
      }
    }

    public static void SetDefaultLogger(Logger logger)
    {
      lock (_loggerLut)
      {
        // A disposed instance is refused. Because this runs under the same lock Dispose uses to
        // clear the default, the check and the assignment cannot interleave with that clearing.
        if (!logger._disposed)
        {
          _defaultLogger = logger;
        }
      }
    }

    public static void LogInfo(string tag, string log)
    {
      // Copied to a local so the null check and the call see the same instance even if Dispose
      // clears the field in between. With no default set, the message is dropped.
      Logger l = _defaultLogger;
      if (l != null)
      {
        l.Info(tag, log);
      }
    }

    public static void LogWarning(string tag, string log)
    {
      Logger l = _defaultLogger;
      if (l != null)
      {
        l.Warning(tag, log);
      }
    }

    public static void LogError(string tag, string log)
    {
      Logger l = _defaultLogger;
      if (l != null)
      {
        l.Error(tag, log);
      }
    }

    private string _logFilepath = "";
    private int _logFileMaxChar = 1024 * 100;
    private Encoding _logEncoding = Encoding.UTF8;
    /// <summary>
    /// Marked volatile because the level checks read it without a lock, while AddLogType and
    /// Dispose change it.
    /// </summary>
    private volatile LogType _logType;

    private Logger(LogType logType, string logFilepath, int logFileMaxChar, Encoding logEncoding)
    {
      _logType = logType;
      _logFilepath = logFilepath;
      _logFileMaxChar = logFileMaxChar;
      _logEncoding = logEncoding;
      // The writer thread starts at construction, and as a background thread it does not keep the
      // process alive.
      _logThread = new Thread(LogThread);
      _logThread.IsBackground = true;
      _logThread.Start();
    }

    ~Logger()
    {
      Dispose();
    }

    public void AddLogType(LogType logType)
    {
      lock (this)
      {
        if (_disposed) { return; }
        // Taken under the instance lock so a widening cannot slip in after Dispose has run.
        _logType |= logType;
      }
    }

    public void Info(string tag, string log)
    {
      // Read without locking. After Dispose the mask is None, so no level passes.
      if ((_logType & LogType.Info) == LogType.Info)
      {
        WriteLine("INFO", tag, log);
      }
    }

    public void Info(string log)
    {
      Info(null, log);
    }

    public void Warning(string tag, string log)
    {
      if ((_logType & LogType.Warning) == LogType.Warning)
      {
        WriteLine("WARNING", tag, log);
      }
    }

    public void Warning(string log)
    {
      Warning(null, log);
    }

    public void Error(string tag, string log)
    {
      if ((_logType & LogType.Error) == LogType.Error)
      {
        WriteLine("ERROR", tag, log);
      }
    }

    public void Error(string log)
    {
      Error(null, log);
    }

    /// <summary>
    /// Owns the open file plus a copy of its text in _log, which decides when and where to trim;
    /// only the writer thread touches it.
    /// </summary>
    class LogWriter : IDisposable
    {
      private FileStream _stream = null;
      private Encoding _encoding = null;
      private StringBuilder _log = new StringBuilder();
      private int _maxChar = 1024 * 100;

      public LogWriter(string filepath, Encoding encoding, int maxChar)
      {
        // FileShare.Read lets others read the log while it is held open, but any other opener
        // asking for write access fails.
        _stream = File.Open(filepath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
        _encoding = encoding;
        _maxChar = maxChar;

        try
        {
          // Existing content is loaded so the size limit counts it, and the read leaves the
          // position at the end so later writes append. A failed read is ignored and starts from
          // an empty copy.
          byte[] lastBuffer = new byte[_stream.Length];
          _stream.Read(lastBuffer, 0, lastBuffer.Length);
          _log.Append(_encoding.GetString(lastBuffer));
        }
        catch { }
      }

      public void Write(string log)
      {
        if (_stream != null && log.Length > 0)
        {
          if (_log.Length + log.Length > _maxChar)
          {
            string newLog = _log.ToString() + log;
            // The search starts maxChar/2 characters from the end, which is positive because
            // newLog is longer than maxChar. Example: maxChar 100, 90 held plus 20 new gives 110,
            // so the search starts at 60; a newline at 64 keeps only the text after it. If no
            // newline is found, everything is dropped, including the new text.
            int offset = newLog.IndexOf(Environment.NewLine, newLog.Length - _maxChar / 2);
            if (offset >= 0)
            {
              newLog = newLog.Substring(offset + Environment.NewLine.Length);
            }
            else
            {
              newLog = "";
            }
            byte[] buffer = _encoding.GetBytes(newLog);
            // Truncates before rewriting from offset 0 so no old bytes remain past the new end.
            // The limit counts characters, not encoded bytes.
            _stream.SetLength(buffer.Length);
            _stream.Seek(0, SeekOrigin.Begin);
            _stream.Write(buffer, 0, buffer.Length);
            _stream.Flush();
            _log = new StringBuilder(newLog);
          }
          else
          {
            byte[] buffer = _encoding.GetBytes(log);
            _stream.Write(buffer, 0, buffer.Length);
            _stream.Flush();
            _log.Append(log);
          }
        }
      }

      public void Dispose()
      {
        if (_stream != null)
        {
          _stream.Close();
          _stream.Dispose();
          _stream = null;
        }
      }
    }

    /// <summary>
    /// Formatted lines not yet given to the writer. This field and the event's Reset are guarded by
    /// lock(this).
    /// </summary>
    private StringBuilder _logQueue = new StringBuilder();
    private Thread _logThread = null;
    /// <summary>
    /// Set by WriteLine when text is queued and by Dispose, and reset by the writer thread after it
    /// takes the queue.
    /// </summary>
    private ManualResetEvent _signalWrite = new ManualResetEvent(false);
    private volatile bool _disposed = false;
    public bool IsDisposed { get { return _disposed; } }
    
    private LogWriter CreateLogWriter()
    {
      LogWriter logWriter = null;
      // Retries about once a second until the file opens or Dispose runs. The wait also ends early
      // whenever a line is queued or Dispose signals.
      while (logWriter == null && !_disposed)
      {
        try
        {
          logWriter = new LogWriter(_logFilepath, _logEncoding, _logFileMaxChar);
          break;
        }
        catch (DirectoryNotFoundException)
        {
          try
          {
            Directory.CreateDirectory(Path.GetDirectoryName(_logFilepath));
            // After creating the missing directory, continue retries at once and skips the wait.
            continue;
          }
          catch { }
        }
        catch (Exception) { }
        _signalWrite.WaitOne(1000, false);
      }
      return logWriter;
    }

    private void LogThread()
    {
      using (LogWriter logWriter = CreateLogWriter())
      {
        // If Dispose came before the file could be opened, the thread ends and queued text is
        // never written.
        if (logWriter == null) { return; }

        string log;
        while (!_disposed)
        {
          _signalWrite.WaitOne();

          log = "";
          // The swap and the Reset share the lock WriteLine uses to append and Set, so a line
          // queued after the swap leaves the event set and is not stranded.
          lock (this)
          {
            log = _logQueue.ToString();
            if (log.Length > 0)
            {
              _logQueue = new StringBuilder();
            }
            _signalWrite.Reset();
          }

          if (log.Length > 0)
          {
            // We'll keep writing until it's succeeded for 5 minutes.
            int count = 60 * 5;
            // Only IOException, such as a file locked by another process, is retried, for up to
            // 300 tries one second apart. Any other exception drops this batch.
            while (count-- > 0)
            {
              try
              {
                logWriter.Write(log);
                break;
              }
              catch (IOException) { }
              catch (Exception)
              {
                break;
              }

              Thread.Sleep(1000);
            }
          }
        }

        // Text queued before Dispose set the flag is written once more here.
        lock (this)
        {
          log = _logQueue.ToString();
          _logQueue = new StringBuilder();
        }
        if (log.Length > 0)
        {
          try
          {
            // A single attempt with errors ignored, because Dispose is blocked in Join waiting for
            // this thread.
            logWriter.Write(log);
          }
          catch (Exception) { }
        }
      }
    }

    void WriteLine(string logTypeName, string tag, string log)
    {
      // The timestamp is taken before the lock, so lines from racing threads may enter the queue
      // slightly out of timestamp order.
      DateTime now = DateTime.Now;

      lock (this)
      {
        // No text is accepted after Dispose, so the writer's final drain sees everything that was
        // queued.
        if (_disposed) { return; }

        if (string.IsNullOrEmpty(tag))
        {
          // Produces "[yyyy-MM-dd HH:mm:ss.fff][TYPE] text", or "[TYPE][tag] text" when a tag is
          // given, with d04, d02 and d03 zero-padding each number.
          _logQueue.AppendFormat(@"[{0:d04}-{1:d02}-{2:d02} {3:d02}:{4:d02}:{5:d02}.{6:d03}][{7}] {8}",
            now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Millisecond, logTypeName, log);
        }
        else
        {
          _logQueue.AppendFormat(@"[{0:d04}-{1:d02}-{2:d02} {3:d02}:{4:d02}:{5:d02}.{6:d03}][{7}][{8}] {9}",
            now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Millisecond, logTypeName, tag, log);
        }

        _logQueue.AppendLine();
        _signalWrite.Set();
      }
    }

    public void Dispose()
    {
      lock (this)
      {
        if (_disposed) { return; }
        // Setting the flag under the lock means no WriteLine can append after this point. Set
        // wakes the writer so its loop can see the flag.
        _disposed = true;
        _signalWrite.Set();
      }

      _logType = LogType.None;

      lock (_loggerLut)
      {
        // Removing the entry lets a later CreateLogger for the same path build a fresh instance
        // with a new thread.
        _loggerLut.Remove(_logFilepath);
        if (object.ReferenceEquals(_defaultLogger, this))
        {
          _defaultLogger = null;
        }
      }

      if (_logThread != null)
      {
        // Blocks until the writer's final flush finishes, which can include waiting out a batch
        // still in its retry loop.
        _logThread.Join();
        _logThread = null;
      }
    }
  }
}
