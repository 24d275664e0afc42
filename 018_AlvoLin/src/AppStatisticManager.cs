/*
 * Records usage statistic entries as JSON lines, gathers them into batch files in a working
 * folder, and uploads each batch on a background thread. Callers enqueue serialized entries under
 * _writeStatsLock. The write thread appends them one at a time to Working.cache, and when that
 * file is large enough, old enough or a submit is forced, renames it to a uniquely named .pending
 * file and wakes the submit thread. The submit thread trims the oldest pending files against a
 * size cap, posts each remaining file as one JSON array, deletes it unless a retryable error
 * occurred, and backs off after failures. Both threads sleep on auto-reset events and stop when
 * Dispose nulls their thread fields and signals them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Jayrock.Json;
using BRIRITOR.Common.License.Base;
using BRIRITOR.Network.LicenseConnector;

namespace AlvoLin
{
  [Guid("801815B6-707E-493A-8BD2-6C39A099C90A")]
  [ClassInterface(ClassInterfaceType.None)]
  public class AppStatisticManager : IAppStatisticManager, IDisposable
  {
    /// <summary>
    /// Sent as api_version with every submission.
    /// </summary>
    private const int API_VERSION = 1;

    /// <summary>
    /// Age, measured from the working cache's creation time, at which a non-empty cache is packed.
    /// </summary>
    private TimeSpan _batchTimeThreshold;
    /// <summary>
    /// Working cache size in bytes at or above which it is packed regardless of age.
    /// </summary>
    private int _batchSizeThreshold;
    /// <summary>
    /// Milliseconds the write thread waits after a failed pack or append before trying again.
    /// </summary>
    private int _writeFailedRetryWaitDuration;
    /// <summary>
    /// Cap on the combined size of .pending files, enforced by RemoveOldPendingFiles.
    /// </summary>
    private int _maxTotalPendingFileSizeThreshold;
    private TimeSpan _removePendingFilesMinInterval;
    /// <summary>
    /// Starts at MinValue so the first pass of the submit loop always runs a cleanup.
    /// </summary>
    private DateTime _removePendingFilesNextInterval = DateTime.MinValue;
    private string _workingFolder;
    /// <summary>
    /// Shared hand-off queue; the write thread swaps the whole queue out under the lock, so callers
    /// hold the lock only for one Enqueue.
    /// </summary>
    private Queue<string> _pendingStatEntryQueue = new Queue<string>();
    private object _writeStatsLock = new object();
    /// <summary>
    /// Reset whenever work is requested and set by the write thread only when it has nothing left
    /// to do; WaitWriteComplete waits on it.
    /// </summary>
    private ManualResetEvent _writeStatsWorkingEvent = new ManualResetEvent(false);
    /// <summary>
    /// Wakes the write thread, and also serves as its interruptible sleep during retry waits.
    /// </summary>
    private AutoResetEvent _writeStatsThreadEvent = new AutoResetEvent(false);
    /// <summary>
    /// Keeps the rename of the working cache and the listing of pending files from interleaving.
    /// </summary>
    private object _submitStatsLock = new object();
    private AutoResetEvent _submitStatsThreadEvent = new AutoResetEvent(false);
    private string _workingCacheFilepath;
    /// <summary>
    /// Cleared by the write thread only after a forced pack succeeds.
    /// </summary>
    private volatile bool _forcePackStatisticBatch = false;
    /// <summary>
    /// Both thread fields double as run flags: Dispose sets them to null and each loop checks them
    /// on every pass.
    /// </summary>
    private volatile Thread _writeStatsThread;
    private volatile Thread _submitStatsThread;
    /// <summary>
    /// Identity values are read on the submit thread for every post while callers may change them.
    /// </summary>
    private volatile string _sno;
    private volatile string _productCode;
    private volatile string _productVersion;
    private volatile string _applicationId;

    public string Sno
    {
      get
      {
        return _sno;
      }
      set
      {
        _sno = value;
      }
    }
    public string ProductCode
    {
      get
      {
        return _productCode;
      }
      set
      {
        _productCode = value;
      }
    }
    public string ProductVersion
    {
      get
      {
        return _productVersion;
      }
      set
      {
        _productVersion = value;
      }
    }
    public string ApplicationId
    {
      get
      {
        return _applicationId;
      }
      set
      {
        _applicationId = value;
      }
    }

    public AppStatisticManager(string workingFolder)
    {
      _workingFolder = workingFolder;
      // A null or empty folder falls back to a folder name relative to the executable.
      if (String.IsNullOrEmpty(_workingFolder))
      {
        _workingFolder = "StatisticStore";
      }

      if (!Path.IsPathRooted(_workingFolder))
      {
        // GetEntryAssembly can return null, so the main module's path is used as the base instead.
        Assembly entryAssembly = Assembly.GetEntryAssembly();
        string basePath = entryAssembly != null ? entryAssembly.Location : Process.GetCurrentProcess().MainModule.FileName;
        _workingFolder = Path.Combine(Path.GetDirectoryName(basePath), _workingFolder);
      }

      // Defaults are assigned before the threads start because both loops read these fields from
      // their first pass.
      ResetBatchTimeThreshold();
      ResetBatchSizeThreshold();
      ResetWriteFailedRetryWaitDuration();
      ResetMaxTotalPendingFileSizeThreshold();
      ResetRemovePendingFilesMinInterval();

      Directory.CreateDirectory(_workingFolder);
      _workingCacheFilepath = Path.Combine(_workingFolder, "Working.cache");

      // Background threads do not keep the process alive; Dispose is the only path that stops them
      // and waits for them.
      _writeStatsThread = new Thread(WriteStatsThread);
      _writeStatsThread.Name = "WriteStatsThread";
      _writeStatsThread.IsBackground = true;
      _writeStatsThread.Start();

      _submitStatsThread = new Thread(SubmitStatsThread);
      _submitStatsThread.Name = "SubmitStatsThread";
      _submitStatsThread.IsBackground = true;
      _submitStatsThread.Start();
    }

    public void RecordDuration(int actionId, string screenId, string menuId, string sessionId, int startStop, string message)
    {
      RecordStats(actionId, screenId, menuId, sessionId, startStop, message);
    }

    public void RecordAction(int actionId, string screenId, string menuId, string sessionId, string message)
    {
      // A null startStop is stored as JSON null, which tells an action apart from a duration
      // record.
      RecordStats(actionId, screenId, menuId, sessionId, null, message);
    }

    public void RecordStats(int actionId, string screenId, string menuId, string sessionId, int? startStop)
    {
      RecordStats(actionId, screenId, menuId, sessionId, startStop, String.Empty);
    }

    public void RecordStats(int actionId, string screenId, string menuId, string sessionId, int? startStop, string message)
    {
      DateTime now = DateTime.Now;

      JsonObject timestamp = new JsonObject();
      timestamp["year"] = now.Year;
      timestamp["month"] = now.Month;
      timestamp["day"] = now.Day;
      timestamp["hour"] = now.Hour;
      timestamp["minute"] = now.Minute;
      // Milliseconds become a decimal fraction of the second, e.g. 12 s and 345 ms gives 12.345.
      timestamp["second"] = now.Second + ((decimal)now.Millisecond * 0.001m);

      JsonObject statEntry = new JsonObject();
      statEntry["timestamp"] = timestamp;
      statEntry["action_id"] = actionId;
      statEntry["screen_id"] = screenId;
      statEntry["menu_id"] = menuId;
      statEntry["session_id"] = sessionId;
      statEntry["start_stop"] = startStop;
      statEntry["message"] = message;

      lock (_writeStatsLock)
      {
        _pendingStatEntryQueue.Enqueue(statEntry.ToString());
      }
      // Resetting before signalling means a WaitWriteComplete call made after this returns cannot
      // see the idle state left over from an earlier pass.
      _writeStatsWorkingEvent.Reset();
      _writeStatsThreadEvent.Set();
    }

    /// <summary>
    /// The flag is handled only after the queue is drained, so entries recorded before this call go
    /// into the forced batch; an empty or missing cache is still not packed.
    /// </summary>
    public void ForceSubmit()
    {
      _forcePackStatisticBatch = true;
      _writeStatsWorkingEvent.Reset();
      _writeStatsThreadEvent.Set();
    }

    /// <summary>
    /// Returns true once the write thread reports it is idle within the timeout, otherwise false.
    /// </summary>
    public bool WaitWriteComplete(int millisecondsTimeout)
    {
      return _writeStatsWorkingEvent.WaitOne(millisecondsTimeout, false);
    }

    public void ResetBatchTimeThreshold()
    {
      _batchTimeThreshold = TimeSpan.FromDays(14);
    }

    public void ResetBatchSizeThreshold()
    {
      _batchSizeThreshold = 50 * 1024; // 50 kB
    }

    public void ResetWriteFailedRetryWaitDuration()
    {
      _writeFailedRetryWaitDuration = 1000; // 1 second
    }

    public void ResetMaxTotalPendingFileSizeThreshold()
    {
      _maxTotalPendingFileSizeThreshold = 10 * 1024 * 1024; // 10 MB
    }

    public void ResetRemovePendingFilesMinInterval()
    {
      _removePendingFilesMinInterval = TimeSpan.FromHours(1); // 1 hour
    }

    public void SetBatchTimeThreshold(int hours)
    {
      SetBatchTimeThreshold(TimeSpan.FromHours(hours));
    }

    /// <summary>
    /// Zero is allowed and makes any non-empty cache old enough to pack on the next pass.
    /// </summary>
    public void SetBatchTimeThreshold(TimeSpan timespan)
    {
      if (timespan.TotalSeconds < 0)
      {
        throw new ArgumentOutOfRangeException("timespan", timespan, "Time threshold must be equal to or larger than 0 second.");
      }
      _batchTimeThreshold = timespan;
    }

    /// <summary>
    /// A value of 1 makes every non-empty cache pack by size.
    /// </summary>
    public void SetBatchSizeThreshold(int byteSize)
    {
      if (byteSize <= 0)
      {
        throw new ArgumentOutOfRangeException("byteSize", byteSize, "Size threshold must be equal to or larger than 1 byte.");
      }
      _batchSizeThreshold = byteSize;
    }

    /// <summary>
    /// Zero makes the write thread retry at once.
    /// </summary>
    public void SetWriteFailedRetryWaitDuration(int milliseconds)
    {
      if (milliseconds < 0)
      {
        throw new ArgumentOutOfRangeException("milliseconds", milliseconds, "Write failed retry wait duration must be equal to or larger than 0 second.");
      }
      _writeFailedRetryWaitDuration = milliseconds;
    }

    public void SetMaxTotalPendingFileSizeThreshold(int byteSize)
    {
      if (byteSize <= 0)
      {
        throw new ArgumentOutOfRangeException("byteSize", byteSize, "Size threshold must be equal to or larger than 1 byte.");
      }
      _maxTotalPendingFileSizeThreshold = byteSize;
    }

    public void SetRemovePendingFilesMinInterval(int hours)
    {
      SetRemovePendingFilesMinInterval(TimeSpan.FromHours(hours));
    }

    /// <summary>
    /// Zero lets cleanup run on every pass of the submit loop.
    /// </summary>
    public void SetRemovePendingFilesMinInterval(TimeSpan timeInterval)
    {
      if (timeInterval.TotalSeconds < 0)
      {
        throw new ArgumentOutOfRangeException("timeInterval", timeInterval, "Time interval must be equal to or larger than 0 second.");
      }
      _removePendingFilesMinInterval = timeInterval;
    }

    /// <summary>
    /// Backoff by consecutive failures: 0 to 5 give 5 to 10 s, 6 to 10 give 20 to 60 s, 11 to 19
    /// give 2 to 10 min, and 20 or more give 30 min.
    /// </summary>
    protected virtual int GetSubmitFailedRetryWaitDuration(int failedCount)
    {
      if (failedCount <= 5)
      {
        return (failedCount + 5) * 1000;
      }
      else if (failedCount <= 10)
      {
        return (failedCount - 4) * 10 * 1000;
      }
      else if (failedCount < 20)
      {
        return (failedCount - 9) * 60 * 1000;
      }
      else
      {
        return 30 * 60 * 1000;
      }
    }

    /// <summary>
    /// Name is a four-digit year, a three-digit day of year and five-digit seconds since midnight,
    /// e.g. day 5 at 3600 s gives 005 and 03600; the fixed width makes name order follow creation
    /// order, and a GUID collision just draws a new GUID.
    /// </summary>
    private string GetUniqueFilePath()
    {
      DateTime now = DateTime.Now;

      int second = (int)now.TimeOfDay.TotalSeconds;
      int dayOfYear = (int)(now.Date - new DateTime(now.Year, 1, 1)).TotalDays + 1;

      string time = String.Format("{0:d4}{1:d3}{2:d5}", now.Year, dayOfYear, second);
      string filepath = Path.Combine(_workingFolder, String.Format("{0}-{1}.pending", time, Guid.NewGuid()));

      while (File.Exists(filepath))
      {
        filepath = Path.Combine(_workingFolder, String.Format("{0}-{1}.pending", time, Guid.NewGuid()));
      }
      return filepath;
    }

    /// <summary>
    /// Packs when the cache reaches the size threshold, or when it is non-empty and forced, created
    /// in the future, or at least the time threshold old; e.g. 100 bytes created 15 days ago with a
    /// 14-day threshold packs. Any exception counts as not yet.
    /// </summary>
    private bool CheckIsTimeToPackStatisticBatch(bool forcePack)
    {
      try
      {
        FileInfo workingFileInfo = new FileInfo(_workingCacheFilepath);
        if (workingFileInfo.Exists)
        {
          if (workingFileInfo.Length >= _batchSizeThreshold)
          {
            return true;
          }
          else if (workingFileInfo.Length > 0)
          {
            if (forcePack)
            {
              return true;
            }
            else if (workingFileInfo.CreationTime > DateTime.Now)
            {
              // In case of Daylight saving time (DST) is finished: Clock is moved backward to start the standard time
              return true;
            }
            else if (DateTime.Now - workingFileInfo.CreationTime >= _batchTimeThreshold)
            {
              return true;
            }
          }
        }
      }
      catch
      {
      }
      return false;
    }

    private bool TryPackStatisticBatch(bool forcePack)
    {
      if (CheckIsTimeToPackStatisticBatch(forcePack))
      {
        // Renaming gives the next append a fresh Working.cache; a failed Move throws to the write
        // loop, which counts it as a failure.
        string filepath = GetUniqueFilePath();

        // Renaming should under lock _submitStatsLock
        lock (_submitStatsLock)
        {
          File.Move(_workingCacheFilepath, filepath);
        }
        _submitStatsThreadEvent.Set();
        return true;
      }
      return false;
    }

    private void SleepWriteStatsThread(int milliseconds)
    {
      // New records or Dispose end the wait early; once the field is null it does not wait at all.
      if (_writeStatsThread != null)
      {
        _writeStatsThreadEvent.WaitOne(milliseconds, false);
      }
    }

    /// <summary>
    /// Each pass tries a size or time pack, takes the shared queue when the local one is empty, and
    /// writes one entry, so the pack check runs between entries. When nothing is left it handles a
    /// forced pack, signals idle and sleeps. Ten consecutive failures or Dispose end the thread,
    /// and exceptions end it silently.
    /// </summary>
    private void WriteStatsThread()
    {
      try
      {
        // Entries taken from the shared queue but not yet written stay here across passes and keep
        // their order.
        Queue<string> pendingEntryQueue = new Queue<string>();
        int writeFailedCount = 0;

        while (_writeStatsThread != null && writeFailedCount < 10)
        {
          try
          {
            TryPackStatisticBatch(false);
            writeFailedCount = 0;
          }
          catch
          {
            SleepWriteStatsThread(_writeFailedRetryWaitDuration);
            writeFailedCount++;
            continue;
          }

          // The swap happens only when the local queue is empty, so older entries are written
          // first.
          if (pendingEntryQueue.Count <= 0)
          {
            lock (_writeStatsLock)
            {
              if (_pendingStatEntryQueue.Count > 0)
              {
                pendingEntryQueue = _pendingStatEntryQueue;
                _pendingStatEntryQueue = new Queue<string>();
              }
            }
          }

          if (pendingEntryQueue.Count > 0)
          {
            try
            {
              // Dequeue follows a successful append, so a failed write retries the same entry;
              // only IOException adds a wait.
              string pendingEntry = pendingEntryQueue.Peek();

              File.AppendAllText(_workingCacheFilepath, pendingEntry + Environment.NewLine);
              pendingEntryQueue.Dequeue();
              writeFailedCount = 0;
            }
            catch (IOException)
            {
              SleepWriteStatsThread(_writeFailedRetryWaitDuration);
              writeFailedCount++;
            }
            catch (Exception)
            {
              writeFailedCount++;
            }
            continue;
          }

          // Failure leaves the flag set, so the forced pack is retried on the next pass.
          if (_forcePackStatisticBatch)
          {
            try
            {
              TryPackStatisticBatch(true);
              writeFailedCount = 0;
            }
            catch
            {
              SleepWriteStatsThread(_writeFailedRetryWaitDuration);
              writeFailedCount++;
              continue;
            }
            _forcePackStatisticBatch = false;
          }
          // A record arriving between these lines leaves the auto-reset event signalled, so the
          // sleep returns at once.
          _writeStatsWorkingEvent.Set();
          SleepWriteStatsThread(Timeout.Infinite);
        }
      }
      catch
      {
      }
    }

    private List<string> GetPendingStatsFilepathList()
    {
      List<string> statsDataFilepathList;

      lock (_submitStatsLock)
      {
        statsDataFilepathList = new List<string>(Directory.GetFiles(_workingFolder, "*.pending"));
      }
      // Fixed-width names make this order oldest first.
      statsDataFilepathList.Sort(delegate (string filepath1, string filepath2)
      {
        return String.Compare(filepath1, filepath2);
      });

      return statsDataFilepathList;
    }

    /// <summary>
    /// Runs at most once per interval. Walking oldest first, once the total reaches the cap it
    /// deletes the oldest files only while the rest still reaches the cap; e.g. four 4 MB files
    /// with a 10 MB cap lose the first file and keep 12 MB. Unreadable files are left out of the
    /// total.
    /// </summary>
    private void RemoveOldPendingFiles()
    {
      if (DateTime.Now >= _removePendingFilesNextInterval)
      {
        long totalPendingFileSize = 0;
        Queue<FileInfo> pendingQueue = new Queue<FileInfo>();

        foreach (string statsDataFilepath in GetPendingStatsFilepathList())
        {
          try
          {
            FileInfo statsDataFileInfo = new FileInfo(statsDataFilepath);

            totalPendingFileSize += statsDataFileInfo.Length;
            pendingQueue.Enqueue(statsDataFileInfo);
          }
          catch
          {
          }

          if (totalPendingFileSize >= _maxTotalPendingFileSizeThreshold)
          {
            while ((totalPendingFileSize - pendingQueue.Peek().Length) >= _maxTotalPendingFileSizeThreshold)
            {
              FileInfo oldPendingFileInfo = pendingQueue.Dequeue();

              // The size is subtracted even if the delete below fails.
              totalPendingFileSize -= oldPendingFileInfo.Length;
              try
              {
                oldPendingFileInfo.Delete();
              }
              catch
              {
              }
            }
          }
        }
        _removePendingFilesNextInterval = DateTime.Now + _removePendingFilesMinInterval;
      }
    }

    private void SleepSubmitStatsThread(int milliseconds)
    {
      if (_submitStatsThread != null)
      {
        _submitStatsThreadEvent.WaitOne(milliseconds, false);
      }
    }

    /// <summary>
    /// Each pass trims old files, lists pending files and posts them oldest first, then lists
    /// again. A network, IO or retryable server error ends the pass and sleeps with backoff; with
    /// no files it sleeps until a pack or Dispose wakes it.
    /// </summary>
    private void SubmitStatsThread()
    {
      try
      {
        int failedCount = 0;

        while (_submitStatsThread != null)
        {
          RemoveOldPendingFiles();

          List<string> statsDataFilepathList = GetPendingStatsFilepathList();

          if (_submitStatsThread != null && statsDataFilepathList.Count > 0)
          {
            try
            {
              foreach (string filepath in statsDataFilepathList)
              {
                if (_submitStatsThread == null)
                {
                  break;
                }

                try
                {
                  StringBuilder entryListSB = new StringBuilder();

                  entryListSB.Append('[');
                  foreach (string entry in File.ReadAllLines(filepath))
                  {
                    if (entry.Length > 0)
                    {
                      entryListSB.Append(entry);
                      entryListSB.Append(',');
                    }
                  }
                  // The last comma becomes the closing bracket, e.g. lines a and b give [a,b].
                  entryListSB[entryListSB.Length - 1] = ']';

                  NameValueCollection postValues = new NameValueCollection();
                  postValues["api_version"] = API_VERSION.ToString();
                  // The file name is the submission id, so a retried file is sent with the same
                  // id.
                  postValues["submission_id"] = Path.GetFileNameWithoutExtension(filepath);
                  postValues["app_id"] = _applicationId;
                  postValues["product_version"] = _productVersion;
                  postValues["product_code"] = _productCode;
                  postValues["sno"] = _sno;
                  postValues["entry_list"] = entryListSB.ToString();
                  // Exceptions caught below decide whether the file is kept for retry or deleted.
                  new ServerResultBase(WebUtil.PostData(UrlConsts.ProductStatisticSubmit, postValues));
                }
                catch (ServerResultErrorException exception)
                {
                  // Error numbers from -1 to -99 keep the file and trigger backoff; other error
                  // numbers, and exceptions not listed, fall through to deletion.
                  if (exception.ErrorNumber < 0 && exception.ErrorNumber > -100)
                  {
                    throw;
                  }
                }
                catch (ServerResultException)
                {
                  throw;
                }
                catch (IOException)
                {
                  throw;
                }
                catch (WebException)
                {
                  throw;
                }
                catch (Exception)
                {
                }

                try
                {
                  // If the delete fails the file stays and is posted again on the next listing.
                  File.Delete(filepath);
                }
                catch
                {
                }

                // One successful file resets the backoff.
                failedCount = 0;
              }
              // Listing again picks up batches packed during this pass.
              continue;
            }
            catch
            {
              // The wait ends early when a new batch is packed or Dispose signals; failedCount
              // stops at Int32.MaxValue.
              SleepSubmitStatsThread(GetSubmitFailedRetryWaitDuration(failedCount));
              if (failedCount < Int32.MaxValue)
              {
                failedCount++;
              }
              continue;
            }
          }
          SleepSubmitStatsThread(Timeout.Infinite);
        }
      }
      catch
      {
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Stops the submit thread first, then the write thread; each is nulled, signalled and joined,
    /// so Dispose blocks until a post or write in progress finishes. A second call finds null
    /// fields and does nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        Thread submitStatsThread = _submitStatsThread;

        if (submitStatsThread != null)
        {
          _submitStatsThread = null;
          _submitStatsThreadEvent.Set();
          submitStatsThread.Join();
        }

        Thread writeStatsThread = _writeStatsThread;

        if (writeStatsThread != null)
        {
          _writeStatsThread = null;
          _writeStatsThreadEvent.Set();
          writeStatsThread.Join();
        }
      }
    }
  }
}
