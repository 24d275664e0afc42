/*
 * Runs a software update on a background thread behind a small progress dialog. It loads the
 * update catalog from a cache file or online, checks each package's checksum, extracts the
 * packages into a temporary folder, stops services whose files are in the update, waits until no
 * process uses an affected file, copies the extracted files into their install folders, restarts
 * the stopped services and cleans up. File, folder and service changes go through an ActionMgr, so
 * a cancel or error can call its Rollback and Cleanup. The worker and the UI thread share the
 * _cancelIssued and _closeIssued flags, and the worker reaches controls only through the
 * Invoke-based helpers. FolderMapper turns the top-level folder of each package entry into a real
 * system folder, and optional custom task executables, numbered 1 to 4, run between stages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Ionic.Zip;
using System.ServiceProcess;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using System.Threading;
using BRIRITOR.Common.OnlineUpdate.UpdateCore;
using System.Text;

namespace ClassicOnlineUpdater
{
    /// <summary>
    /// Modal progress dialog that drives the whole update from its own worker thread. The form
    /// never closes on its own: only CloseDialog closes it, with OK on success and Cancel after a
    /// rollback. ErrorCode tells the caller why a failed run ended.
    /// </summary>
    internal class UpdateExecutor : Form
    {
        /// <summary>
        /// List of services being stopped during update
        /// </summary>
        private class ServiceToStartEntry
        {
            private string _serviceName;
            /// <summary>Name of service</summary>
            public string ServiceName
            {
                get
                {
                    return _serviceName;
                }
            }

            /// <summary>
            /// StopServiceIfUpdateAvailable stores ServiceControllerStatus.Stopped here.
            /// StartAllRequiredServices later passes the value unchanged as the second argument of
            /// ActionMgr.ServiceSetStatus when it starts the service again.
            /// </summary>
            private ServiceControllerStatus? _originalStatus;
            /// <summary>
            /// Original status of service before it is stopped.
            /// </summary>
            public ServiceControllerStatus? OriginalStatus
            {
                get
                {
                    return _originalStatus;
                }
            }

            public ServiceToStartEntry(string serviceName, ServiceControllerStatus? originalStatus)
            {
                _serviceName = serviceName;
                _originalStatus = originalStatus;
            }
        }
        /// <summary>
        /// Services stopped by StopServiceIfUpdateAvailable, in the order they were stopped.
        /// StartAllRequiredServices walks the list in that same order. An entry is added only after
        /// the stop call returns without an exception, so a stop that failed or was cancelled
        /// leaves no entry to restart.
        /// </summary>
        private List<ServiceToStartEntry> _serviceToStartList = new List<ServiceToStartEntry>();

        /// <summary>
        /// Maps update contents into its corresponding install folders.
        /// </summary>
        private class FolderMapper
        {
            /// <summary>
            /// Keyed by the top-level folder name used inside packages, such as "PROGRAMFILES". The
            /// dictionary uses the default string comparer, so keys match case-sensitively: a
            /// package folder named "programfiles" is not mapped.
            /// </summary>
            private Dictionary<string, MappingEntry> _mappedFolderLut = new Dictionary<string, MappingEntry>();

            /// <summary>
            /// Holds a destination fixed when the entry is created and a source that stays null
            /// until ProcessDirInfo finds an extracted folder with the key's name.
            /// ForAllMappedFolders skips entries whose source is still null, so a key that no
            /// package used is never copied.
            /// </summary>
            private abstract class MappingEntry
            {
                private string _mappingSrcPath;

                /// <summary>Destination path to map the folder to</summary>
                public abstract string MappingDestPath { get; }

                /// <summary>Source path of mapped folder</summary>
                public string MappingSrcPath
                {
                    get
                    {
                        return _mappingSrcPath;
                    }
                }
                public void SetMappingSrcPath(string mappingSrcPath)
                {
                    _mappingSrcPath = mappingSrcPath;
                }
            }
            /// <summary>
            /// The only concrete entry type. Its destination may be null, as for "TEMPORARY", which
            /// marks a folder that is recognised as mapped but never copied anywhere.
            /// </summary>
            private class MappingEntryDirectory : MappingEntry
            {
                private string _mappingDestPath;

                /// <summary>Destination path to map the file to</summary>
                public override string MappingDestPath
                {
                    get
                    {
                        return _mappingDestPath;
                    }
                }
                public MappingEntryDirectory(string mappingDestPath)
                {
                    _mappingDestPath = mappingDestPath;
                }
            }

            /// <summary>
            /// The first mapping for a key wins. A later call with the same key is ignored instead
            /// of throwing the duplicate-key exception that Dictionary.Add would raise.
            /// </summary>
            public void AddMapping(string mappingKeyName, string mappingDestPath)
            {
                if (!_mappedFolderLut.ContainsKey(mappingKeyName))
                {
                    _mappedFolderLut.Add(mappingKeyName, new MappingEntryDirectory(mappingDestPath));
                }
            }

            /// <summary>
            /// Called by ApplyUpdates for each top-level extracted folder. It returns true when the
            /// folder name is a mapping key and records the folder's full path as that entry's
            /// source, so the third pass of ApplyUpdates can copy it. It returns false so the
            /// caller copies the folder under the update root instead. A key with a null
            /// destination still returns true, so that folder is claimed but never copied.
            /// </summary>
            public bool ProcessDirInfo(DirectoryInfo dirInfo)
            {
                if (_mappedFolderLut.ContainsKey(dirInfo.Name))
                {
                    _mappedFolderLut[dirInfo.Name].SetMappingSrcPath(dirInfo.FullName);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Get mapped destination path for the updated source path
            /// </summary>
            /// <param name="srcPath">Source file/folder path</param>
            /// <returns>Mapped destination file/folder path, null if not mapped</returns>
            public string GetMappedDestination(string srcPath)
            {
                // Must be relative path
                if (Path.IsPathRooted(srcPath))
                {
                    return null;
                }

                // Scan for token between separators
                int prevPos = 0;
                // Only the first path segment is used as the key; everything after it is kept as a
                // suffix.
                string mappingKeyName = string.Empty;

                // Skip separators in the beginning of the path
                if ((srcPath[prevPos] == '/') ||
                    (srcPath[prevPos] == '\\'))
                {
                    // Only one leading separator is skipped. With "//A/b" the next character is
                    // again a separator, so the token found below is empty and the method returns
                    // null.
                    prevPos++;
                }
                // A path made of a single separator, "/" or "\", ends here with null.
                if (prevPos >= srcPath.Length)
                {
                    return null;
                }

                // IndexOf returns -1 when the character is absent, which is below prevPos. The
                // checks below rely on that to mean "not found".
                int forwardSlashPos = srcPath.IndexOf('/', prevPos);
                int backwardSlashPos = srcPath.IndexOf('\\', prevPos);

                // No separator found, end of path
                if ((forwardSlashPos < prevPos) &&
                    (backwardSlashPos < prevPos))
                {
                    // With no separator the whole remainder is the key, for example "PROGRAMFILES"
                    // on its own. prevPos moves to the end, so the suffix appended on return is
                    // empty and the result is just the mapped folder.
                    mappingKeyName = srcPath.Substring(prevPos);
                    prevPos = srcPath.Length;
                }
                // Separator found in the middle of the path
                else
                {
                    if (forwardSlashPos < prevPos)
                    {
                        // An absent separator is replaced by int.MaxValue so Math.Min picks the
                        // one that exists. This lets a path use either '/' or '\' as its first
                        // separator.
                        forwardSlashPos = int.MaxValue;
                    }
                    if (backwardSlashPos < prevPos)
                    {
                        backwardSlashPos = int.MaxValue;
                    }
                    int currPos = Math.Min(forwardSlashPos, backwardSlashPos);

                    // For "COMMON_APPDATA/App/x.dll" the key is "COMMON_APPDATA" and prevPos stops
                    // on the '/'. The suffix "/App/x.dll" therefore keeps its leading separator.
                    mappingKeyName = srcPath.Substring(prevPos, currPos - prevPos);
                    prevPos = currPos;
                }

                // Folder mapping must exist
                if (string.IsNullOrEmpty(mappingKeyName))
                {
                    return null;
                }
                // An unknown key, or a key whose destination is null such as "TEMPORARY", gives
                // null. UpdateThread then falls back to a path under the update root.
                if (!_mappedFolderLut.ContainsKey(mappingKeyName) ||
                    (_mappedFolderLut[mappingKeyName].MappingDestPath == null))
                {
                    return null;
                }

                // This is plain concatenation, not Path.Combine, and it relies on the suffix
                // starting with a separator. A mapped folder "D:\Data" and suffix "/App/x.dll"
                // give "D:\Data/App/x.dll", which UpdateThread compares only after lower-casing it
                // and turning '/' into '\'.
                return _mappedFolderLut[mappingKeyName].MappingDestPath + srcPath.Substring(prevPos);
            }

            /// <summary>
            /// Returning false from the callback stops the iteration over the remaining entries.
            /// </summary>
            public delegate bool MappedFolderActionDelegate(string srcPath, string destPath);
            /// <summary>
            /// Visits entries in the dictionary's enumeration order. It invokes the callback only
            /// for entries that have both a recorded source folder and a non-null destination.
            /// </summary>
            public void ForAllMappedFolders(MappedFolderActionDelegate mappedFolderAction)
            {
                foreach (MappingEntry entry in _mappedFolderLut.Values)
                {
                    if ((entry.MappingSrcPath != null) &&
                        (entry.MappingDestPath != null))
                    {
                        if (!mappedFolderAction.Invoke(entry.MappingSrcPath, entry.MappingDestPath))
                        {
                            return;
                        }
                    }
                }
            }
        }

        // Error code result from update process
        private ProcessErrorCode _errorCode;
        /// <summary>
        /// Stays at its default value after success or a user cancel. Only the two catch blocks at
        /// the end of UpdateThread set it.
        /// </summary>
        public ProcessErrorCode ErrorCode { get { return _errorCode; } }

        private UpdaterContext _updaterContext;
        private UpdateCatalog _catalog;
        /// <summary>
        /// Runs UpdateThread. It is created in the constructor and started once from OnLoad.
        /// </summary>
        private Thread _thread;
        /// <summary>
        /// Set only by IssueCancelCommand, after the user confirms, and never reset. The worker
        /// polls it between steps, inside RetryableOperation and in ZipExtractProgress. ActionMgr
        /// calls poll it through CheckIsCancelled.
        /// </summary>
        private bool _cancelIssued;
        /// <summary>
        /// Set by CloseDialog just before it calls Close, so that OnClosing lets that close
        /// through. Without it, any close attempt becomes a cancel request.
        /// </summary>
        private bool _closeIssued;
        /// <summary>
        /// CancelUpdate calls its Rollback and then its Cleanup. The success path calls only
        /// Cleanup. Temporary folders and files, folder creations, file copies and service status
        /// changes in this class all go through it.
        /// </summary>
        private ActionMgr _actionMgr = new ActionMgr();
        /// <summary>
        /// Random temporary folder holding the extracted content of all packages. Each top-level
        /// folder in it is either a mapping key or a folder relative to the update root.
        /// </summary>
        private string _updateSourcePath;
        /// <summary>
        /// Number of zip entries in packages that are already fully extracted. ZipExtractProgress
        /// adds in-package progress to it: with packages of 40 and 25 entries, the bar runs from 40
        /// to 65 while the second package extracts.
        /// </summary>
        private int _extractedBaseCount;
        /// <summary>
        /// Sum of zip.Count over the packages that passed the scan, used as the progress maximum
        /// during extraction. A value of zero after the scan means there is nothing to apply.
        /// </summary>
        private int _totalEntryCount;
        /// <summary>
        /// Files examined so far by UpdateFolder, used as the progress value while files are being
        /// copied.
        /// </summary>
        private int _currentFileCount;
        /// <summary>
        /// Count of all files under the extraction folder, used as the progress maximum while files
        /// are being copied.
        /// </summary>
        private int _totalFileCount;

        /// <summary>
        /// The thread is only created here. It is started in OnLoad so the window handle that
        /// Invoke needs already exists when the worker begins.
        /// </summary>
        public UpdateExecutor(UpdaterContext updaterContext)
        {
            InitializeComponent();
            _updaterContext = updaterContext;
            _thread = new Thread(UpdateThread);

        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _thread.Start();
        }

        /// <summary>
        /// Any close that CloseDialog did not start becomes a cancel request and is refused. If the
        /// user confirms, the worker sees the flag at its next check, rolls back and then closes
        /// the dialog itself. If the user answers No, nothing changes and the window stays open.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!_closeIssued)
            {
                // Prevent user from force closing update window using keyboard
                IssueCancelCommand();
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The button only raises the request; the worker acts on the flag at its next check.
        /// </summary>
        private void uxCancel_Click(object sender, EventArgs e)
        {
            IssueCancelCommand();
        }

        /// <summary>
        /// Body of the worker thread. A run ends either with CloseDialog(OK) after success or with
        /// CancelUpdate, which rolls back and closes with Cancel. Errors are logged, shown to the
        /// user and followed by CancelUpdate. After each stage a cancel check returns early, so
        /// later stages never run once the flag is set.
        /// </summary>
        private void UpdateThread()
        {
            try
            {
                // Make sure we have temporary folder to work with
                if (!Directory.Exists(_updaterContext.DeprecatedFolderPath))
                {
                    try
                    {
                        Util.DirectoryCreateWithFullControlForEveryone(_updaterContext.DeprecatedFolderPath);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("Failed to create temporary folder." + Environment.NewLine + ex.ToString());
                        throw new ProcessErrorException(ProcessErrorCode.FailedCreateTempFolder, "Failed to create temporary folder." + Environment.NewLine + ex.Message);
                    }
                }

                // Get catalog from cache file
                try
                {
                    Logger.LogInfo("Getting catalog from file.");
                    // The cache file is the upper-cased Sno plus ".cache" in the package folder.
                    // Any failure lands in the catch: a missing or unreadable file, text that is
                    // not a JSON array so the cast fails, or an array that UpdateCatalog rejects.
                    JsonArray jsonEntryArray = (JsonArray)JsonConvert.Import(File.ReadAllText(Path.Combine(_updaterContext.UpdatePackagePath, _updaterContext.Sno.ToUpper() + ".cache")));
                    _catalog = new UpdateCatalog(jsonEntryArray);
                }
                catch (Exception ex)
                {
                    // Try to get catalog info online if he cache file doesn't exist or the file is corrupted
                    if (_updaterContext.CanGetUpdateCatalog)
                    {
                        Logger.LogWarning("Failed to get catalog info from file." + Environment.NewLine + ex.ToString());

                        try
                        {
                            Logger.LogInfo("Getting catalog online.");
                            // The online fallback is used only when the context allows it. A
                            // failure there, or a disallowed fallback, ends the run with
                            // MissingCatalog.
                            _catalog = OnlineUpdater.GetCatalog(_updaterContext.Host, _updaterContext.Sno, _updaterContext.ProductCode, _updaterContext.VersionMajor, _updaterContext.VersionMinor, _updaterContext.VersionBuild, _updaterContext.VersionRevision, _updaterContext.HotfixNumber, true);
                        }
                        catch (Exception ex2)
                        {
                            Logger.LogError("Failed to get catalog info online." + Environment.NewLine + ex2.ToString());
                            throw new ProcessErrorException(ProcessErrorCode.MissingCatalog, "Failed to get update catalog.");
                        }
                    }
                    else
                    {
                        Logger.LogError("Failed to get catalog info from file." + Environment.NewLine + ex.ToString());
                        throw new ProcessErrorException(ProcessErrorCode.MissingCatalog, "Failed to get update catalog.");
                    }
                }

                // Create extraction folder
                List<string> affectedFilepathList = new List<string>();
                // A fresh folder is used for each run. It is registered with ActionMgr as
                // temporary, so both the success cleanup and a cancel remove it.
                _updateSourcePath = Util.GetRandomTempFolderPath();
                _extractedBaseCount = 0;
                _totalEntryCount = 0;
                try
                {
                    Util.DirectoryCreateWithFullControlForEveryone(_updateSourcePath);
                    _actionMgr.AddTempFolder(_updateSourcePath);
                }
                catch (Exception ex)
                {
                    Logger.LogError("Failed to create temporary folder." + Environment.NewLine + ex.ToString());
                    throw new ProcessErrorException(ProcessErrorCode.FailedCreateTempFolder, "Failed to create temporary folder." + Environment.NewLine + ex.Message);
                }

                // Create folder mapping table
                FolderMapper folderMapper = new FolderMapper();
                // "TEMPORARY" has no destination, so files under it are extracted but never
                // copied. TryRunCustomTask looks for its executables there. The other keys point
                // to special folders of this machine, and "WINDOWS" comes from the windir
                // environment variable.
                folderMapper.AddMapping("TEMPORARY", null);
                folderMapper.AddMapping("COMMON", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "Sage Software"));
                folderMapper.AddMapping("COMMON_PROGRAMFILES", Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles));
                folderMapper.AddMapping("COMMON_APPDATA", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                folderMapper.AddMapping("LOCAL_APPDATA", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
                folderMapper.AddMapping("PROGRAMFILES", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
                folderMapper.AddMapping("SYSTEM", Environment.GetFolderPath(Environment.SpecialFolder.System));
                folderMapper.AddMapping("WINDOWS", Environment.GetEnvironmentVariable("windir"));

                // Process catalog entries, filter-out those with missing/corrupted package
                string currProcessModuleFilepath = Process.GetCurrentProcess().MainModule.FileName.ToLower().Replace('/', '\\');
                // Release note path of the last package that passed the scan.
                // GetValidReleaseNoteFilepath checks it after the update.
                string lastEntryReleaseNoteFilepath = null;
                List<UpdateCatalog.Entry> processedEntryList = new List<UpdateCatalog.Entry>();
                // Packages are taken in catalog order, and the scan stops at the first one that is
                // missing or fails its checksum. Only an unbroken run of valid packages from the
                // start of the catalog is applied: with packages A, B and C where B is missing,
                // only A is applied.
                foreach (UpdateCatalog.Entry entry in _catalog)
                {
                    if (_cancelIssued)
                    {
                        CancelUpdate();
                        return;
                    }
                    
                    string packageFilepath = Path.Combine(_updaterContext.UpdatePackagePath, entry.UpdateId + ".zip");

                    // Make sure package exists and its checksum matches
                    if ((!File.Exists(packageFilepath)) ||
                        (Util.FileGetChecksum(packageFilepath) != entry.Checksum))
                    {
                        // Stop processing catalog entries (remaining entries will be skipped)
                        Logger.LogWarning(string.Format("Update package '{0}' doesn't exist or its content is corrupted. Remaining packages will be skipped.", packageFilepath));
                        break;
                    }

                    // Process zip content
                    using (ZipFile zip = new ZipFile(packageFilepath))
                    {
                        // zip.Count includes directory entries, matching what the extraction
                        // progress events count.
                        _totalEntryCount += zip.Count;
                        processedEntryList.Add(entry);
                        lastEntryReleaseNoteFilepath = entry.ReleaseNoteFilepath;

                        // Iterate zip content to construct list of affected processes
                        foreach (ZipEntry zipEntry in zip.Entries)
                        {
                            // Optimization: skip processing for affected path if file is directory
                            if (!zipEntry.IsDirectory)
                            {
                                // An entry under a mapped folder gets its mapped destination; any
                                // other entry gets a path under the update root. The updater's own
                                // executable, compared in the same lower-case, backslash form as
                                // currProcessModuleFilepath, is left out of the list so the
                                // process scan does not look for the running updater.
                                string affectedPath = folderMapper.GetMappedDestination(zipEntry.FileName);
                                if (affectedPath == null)
                                {
                                    affectedPath = Path.Combine(_updaterContext.UpdateRootPath, zipEntry.FileName);
                                }

                                // Not including updater because it has been lifted out
                                if (currProcessModuleFilepath != affectedPath.ToLower().Replace('/', '\\'))
                                {
                                    affectedFilepathList.Add(affectedPath);
                                }
                            }
                        }
                    }
                }
                // Check cancel right away
                if (_cancelIssued)
                {
                    CancelUpdate();
                    return;
                }
                // Return if there's no update to apply
                if (_totalEntryCount <= 0)
                {
                    // Reached when no package passed the scan, or when the packages that passed
                    // hold no entries.
                    Logger.LogWarning("No update package to apply.");
                    throw new ProcessErrorException(ProcessErrorCode.NoUpdatePackage, "No update package to apply.");
                }

                // Initialize progress bar (with number of files to be extracted)
                SetProgressBarParam(_totalEntryCount, 0);

                // Extract entire hotfix package
                foreach (UpdateCatalog.Entry entry in processedEntryList)
                {
                    // The package list was fixed by the scan above, so this loop extracts exactly
                    // the packages counted in _totalEntryCount.
                    if (_cancelIssued)
                    {
                        CancelUpdate();
                        return;
                    }

                    // Note: each package has been checked in above iteration
                    string packageFilepath = Path.Combine(_updaterContext.UpdatePackagePath, entry.UpdateId + ".zip");
                    // Safety measure in the unlikely event where user is fast enough to change the file after
                    // above iteration and before extraction starts
                    if (Util.FileGetChecksum(packageFilepath) != entry.Checksum)
                    {
                        // A mismatch found now is fatal (CorruptedPackage), unlike the first pass,
                        // which only stopped adding packages.
                        throw new ProcessErrorException(ProcessErrorCode.CorruptedPackage, string.Format("Update package '{0}' is corrupted.", packageFilepath));
                    }

                    // A failure asks the user Retry or Cancel. A retry extracts the whole package
                    // again, and OverwriteSilently replaces anything half-written.
                    // _extractedBaseCount grows only after the package fully succeeds, so a
                    // retried package restarts its progress from the same base.
                    RetryableOperation(
                        delegate
                        {
                            using (ZipFile zip = new ZipFile(packageFilepath))
                            {
                                // Register ZipExtractProgress event handler to allow progress update and cancel support
                                SetProgressLabel("Extracting package..." + Environment.NewLine + entry.Title);
                                // The handler is attached to this ZipFile instance only, and the
                                // using block disposes it, so retries do not stack handlers.
                                zip.ExtractProgress += new EventHandler<ExtractProgressEventArgs>(ZipExtractProgress);
                                zip.ExtractAll(_updateSourcePath, ExtractExistingFileAction.OverwriteSilently);
                                _extractedBaseCount += zip.Count;
                                SetProgressBarValue(_extractedBaseCount);
                                SetDetailsLabel("");
                            }
                        },
                        string.Format("Failed to extract package '{0}'.", packageFilepath),
                        "retry extracting the package"
                    );

                }
                // RetryableOperation returns quietly when cancelled, so the flag has to be tested
                // again after the loop.
                if (_cancelIssued)
                {
                    CancelUpdate();
                    return;
                }

                // Wait 0.5 second after extraction (make sure anti-virus isn't locking any extracted files)
                System.Threading.Thread.Sleep(500);

                // Run custom commands - first custom task before killing and stopping services and processes:
                TryRunCustomTask("1");
                // TryRunCustomTask returns quietly on cancel instead of throwing, so every stage
                // in this method is followed by a check like this one.
                if (_cancelIssued)
                {
                    CancelUpdate();
                    return;
                }

                // One progress step per service stop. Each stop depends only on whether the
                // extracted content holds that service's folder or file.
                SetProgressBarParam(5, 0);

                // Stop services
                SetProgressLabel("Stopping Services...");
                // updateSource is relative to the extraction folder and starts with a mapping key
                // such as "COMMON", so it is checked against the extracted content, not against
                // the installed files.
                StopServiceIfUpdateAvailable("MinoNexUpdateService", "COMMON\\UpdateService");
                SetProgressBarValue(1);
                if (_cancelIssued)
                {
                    CancelUpdate();
                    return;
                }
                StopServiceIfUpdateAvailable("MinoNexBackupService", "COMMON\\BackupService");
                SetProgressBarValue(2);
                if (_cancelIssued)
                {
                    CancelUpdate();
                    return;
                }
                StopServiceIfUpdateAvailable("MinoNexLicenseService", "COMMON\\LicenseService");
                SetProgressBarValue(3);
                if (_cancelIssued)
                {
                    CancelUpdate();
                    return;
                }
                StopServiceIfUpdateAvailable("MinoNexServiceWatchdog", "COMMON\\LicenseService\\BRIRITOR.Phoenix.Server.Watchdog.exe");
                SetProgressBarValue(4);
                if (_cancelIssued)
                {
                    CancelUpdate();
                    return;
                }
                StopServiceIfUpdateAvailable("WELTERIA.ClientService", "COMMON_PROGRAMFILES\\Access Software\\WELTERIA.ClientService\\WELTERIA.ClientService.exe");
                SetProgressBarValue(4);
                if (_cancelIssued)
                {
                    CancelUpdate();
                    return;
                }
                StopServiceIfUpdateAvailable("TelmeVexPremiseService", "COMMON\\SisPremiseService\\BRIRITOR.SIS.Premise.Service.exe");
                SetProgressBarValue(5);
                if (_cancelIssued)
                {
                    CancelUpdate();
                    return;
                }
                // Wait 0.5 second after stopping services and before killing processes (after finishing the last Stop operation, to avoid premature close)
                System.Threading.Thread.Sleep(500);

                // Repeats until no process is found for any affected path. Each round shows the
                // lister dialog modally on the UI thread and then scans again. Cancel in the
                // lister still asks for confirmation; if the user declines, the loop simply runs
                // another round.
                DistinctProcessList currAffectedProcesses = GetAffectedProcessesByFilepathList(affectedFilepathList);
                while (currAffectedProcesses.Count > 0)
                {
                    if (ShowBlockingProcessLister(affectedFilepathList, currAffectedProcesses) == DialogResult.Cancel)
                    {
                        IssueCancelCommand();
                    }
                    if (_cancelIssued)
                    {
                        CancelUpdate();
                        return;
                    }
                    currAffectedProcesses = GetAffectedProcessesByFilepathList(affectedFilepathList);
                }
                // Wait 0.5 second after stopping processes and before applying updates (allow file system updates to be flushed + processes to be terminated)
                System.Threading.Thread.Sleep(500);

                // Run custom commands - second custom task before applying updates:
                TryRunCustomTask("2");
                // Custom task 2 has run at this point, after services and blocking processes are
                // gone and before any installed file changes.
                if (_cancelIssued)
                {
                    CancelUpdate();
                    return;
                }

                // Apply updates
                ApplyUpdates(_updateSourcePath, _updaterContext.UpdateRootPath, folderMapper);
                if (_cancelIssued)
                {
                    CancelUpdate();
                    return;
                }

                // Wait 0.5 second after applying updates (make sure anti-virus isn't locking any applied files)
                // Note: as it turned out, risk is not just from anti-virus, but also from Windows Defender
                System.Threading.Thread.Sleep(500);

                // Run custom commands - third custom task before starting services:
                TryRunCustomTask("3");
                // Custom task 3 has run at this point, after the files are copied and before the
                // stopped services start again.
                if (_cancelIssued)
                {
                    CancelUpdate();
                    return;
                }

                // Start all required services
                StartAllRequiredServices();
                // StartAllRequiredServices has just restarted, in stop order, every service
                // recorded in _serviceToStartList.
                if (_cancelIssued)
                {
                    CancelUpdate();
                    return;
                }

                // Wait 0.5 second after starting services (to give chance for them to launch new processes)
                System.Threading.Thread.Sleep(500);

                // Run custom commands - fourth custom task after starting services and before cleaning-up temporary files:
                TryRunCustomTask("4");
                // Custom task 4 has run at this point, after the services started and before
                // temporary files are removed.
                if (_cancelIssued)
                {
                    CancelUpdate();
                    return;
                }

                // Do not allow cancel once update has completed
                SetUpdateCompletedUi();
                // A cancel confirmed just before the button was disabled is still honoured here.
                // After this check UpdateThread no longer reads the flag, so later requests change
                // nothing.
                if (_cancelIssued)
                {
                    CancelUpdate();
                    return;
                }

                // Post-update actions

                SetProgressBarMarqueeStyle();
                SetProgressLabel("Cleanup temporary files...");

                // Cleanup: let action manager cleanup temporary files (such as extracted package and deprecated files)
                try
                {
                    // Each cleanup step has its own empty catch. The update is already applied, so
                    // a leftover file must not turn the run into a failure.
                    _actionMgr.Cleanup();
                }
                catch { }

                // Cleanup: delete original packages
                foreach (UpdateCatalog.Entry entry in processedEntryList)
                {
                    try
                    {
                        // Only the packages that were actually applied are deleted. Packages
                        // skipped by the scan stay in the package folder.
                        Util.FileDelete(Path.Combine(_updaterContext.UpdatePackagePath, entry.UpdateId + ".zip"), 0, null);
                    }
                    catch { }
                }

                // Cleanup: delete catalog cache file
                try
                {
                    // The catalog cache is removed together with the packages it described.
                    Util.FileDelete(Path.Combine(_updaterContext.UpdatePackagePath, _updaterContext.Sno.ToUpper() + ".cache"), 0, null);
                }
                catch { }

                // Cleanup: remove any remaining files from Updater's deprecation folder (in case there are locked files up to this point)
                foreach (string fileToDelete in Directory.GetFiles(_updaterContext.DeprecatedFolderPath, "*.*", SearchOption.AllDirectories))
                {
                    // Files are deleted one by one, so one locked file does not stop the others
                    // before the folder itself is deleted recursively.
                    try
                    {
                        Util.FileDelete(fileToDelete, 0, null);
                    }
                    catch { }
                }
                // Cleanup: remove updater deprecated items
                try
                {
                    Util.DirectoryDelete(_updaterContext.DeprecatedFolderPath, true, 0, null);
                }
                catch { }

                // Wait a bit after cleanup
                System.Threading.Thread.Sleep(500);

                // Mark progress bar as completed
                SetProgressBarParam(100, 100);
                // The bar was set to 100 of 100 just before, so it shows as full under this final
                // message.
                SetProgressLabel("Update completed successfully.");

                // Wait a bit for UI display purpose
                System.Threading.Thread.Sleep(500);

                // Show completion message box
                StringBuilder completionMessageBuffer = new StringBuilder();
                completionMessageBuffer.Append("Update has completed successfully.");

                // The result may be the newest note found in the ReleaseNotes folder even when the
                // last package named no release note.
                lastEntryReleaseNoteFilepath = GetValidReleaseNoteFilepath(lastEntryReleaseNoteFilepath);
                if (!string.IsNullOrEmpty(lastEntryReleaseNoteFilepath))
                {
                    completionMessageBuffer.AppendLine();
                    completionMessageBuffer.AppendLine();
                    completionMessageBuffer.Append("Do you want to view latest release note?");
                    if (ShowMessage(completionMessageBuffer.ToString(), "Update Completed", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        // The note opens with whatever handler the shell associates with its file
                        // type.
                        System.Diagnostics.Process.Start(lastEntryReleaseNoteFilepath);
                    }
                }
                else
                {
                    ShowMessage(completionMessageBuffer.ToString(), "Update Completed");
                }

                // Restart the calling program
                try
                {
                    // Relaunch failures are swallowed, so they never change the successful result.
                    if (!string.IsNullOrEmpty(_updaterContext.ProgramFilepath))
                    {
                        ProcessStartInfo startInfo = new ProcessStartInfo(_updaterContext.ProgramFilepath);
                        // Set working folder if filepath is absolute path
                        if (Path.IsPathRooted(_updaterContext.ProgramFilepath))
                        {
                            // For a relative path the working directory is left as inherited from
                            // the updater.
                            startInfo.WorkingDirectory = Path.GetDirectoryName(_updaterContext.ProgramFilepath);
                        }
                        System.Diagnostics.Process.Start(startInfo);
                    }
                }
                catch { }

                // This return skips the CancelUpdate call at the end of the method, which runs
                // only after a caught exception.
                CloseDialog(DialogResult.OK);
                return;
            }
            catch (ProcessErrorException ex)
            {
                // ProcessErrorException carries its own error code, which is kept for the caller.
                Logger.LogError("Failed to apply update." + Environment.NewLine + ex.ToString());
                ShowMessage("Failed to apply update." + Environment.NewLine + ex.Message, "Update Error");
                _errorCode = ex.ErrorCode;
            }
            catch (Exception ex)
            {
                // Any other exception is reported with the generic Exception code.
                Logger.LogError("Failed to apply update." + Environment.NewLine + ex.ToString());
                ShowMessage("Failed to apply update." + Environment.NewLine + ex.Message, "Update Error");
                _errorCode = ProcessErrorCode.Exception;
            }
            // After either error the changes made so far are rolled back and the dialog closes
            // with Cancel.
            CancelUpdate();
        }

        /// <summary>
        /// Runs every "UpdateCustomTask{taskId}*.exe" from the extracted TEMPORARY folder in sorted
        /// order, passing the quoted update root as the only argument. Exit codes of -2000 or lower
        /// are retryable errors. Codes from -1999 to -1000 let the user continue. Codes from -999
        /// to -1 are fatal, and zero or higher counts as success. With no matching files the method
        /// returns without touching the progress bar.
        /// </summary>
        private void TryRunCustomTask(string taskId)
        {
            string[] filesToRun = null;
            try
            {
                // A missing TEMPORARY folder makes GetFiles throw; the empty catch leaves
                // filesToRun null, which means there is nothing to run.
                filesToRun = Directory.GetFiles(Path.Combine(_updateSourcePath, "TEMPORARY"), string.Format("UpdateCustomTask{0}*.exe", taskId));
            }
            catch { }
            if ((filesToRun == null) ||
                (filesToRun.Length == 0))
            {
                return;
            }

            int currProgressBar = 0;
            // The maximum is one more than the task count. The first step is filled before any
            // task runs, so with three tasks the bar reads 1 of 4 at the start and 4 of 4 after
            // the last task.
            SetProgressBarParam(filesToRun.Length + 1, 0);
            SetProgressLabel(string.Format("Running custom update task ({0})...", taskId));

            // Sort filepath by filename
            List<string> fileToRunList = new List<string>(filesToRun);
            // Files share one folder, so ordering by full path with string.Compare
            // (culture-sensitive) orders them by file name. "UpdateCustomTask1a.exe" therefore
            // runs before "UpdateCustomTask1b.exe".
            fileToRunList.Sort(delegate(string filepath1, string filepath2)
            {
                return string.Compare(filepath1, filepath2);
            });

            SetProgressBarValue(++currProgressBar);

            foreach (string customTaskFilepath in fileToRunList)
            {
                int exitCode = 0;
                // exitCode is captured by the delegate. After a retryable failure it still holds
                // the failing code when RetryableOperation returns because of a cancel, which the
                // flag check below handles before the code is judged.
                RetryableOperation(
                    delegate
                    {
                        // Explicitly start a new process for each call so we're guaranteed that
                        // Exception is throw if process failed to start (prevents potential
                        // race condition where process finishes before it can be enumerated
                        // and its ExitCode be obtained.
                        Process customProcess = System.Diagnostics.Process.Start(customTaskFilepath, "\"" + _updaterContext.UpdateRootPath + "\"");
                        customProcess.WaitForExit();
                        exitCode = customProcess.ExitCode;

                        // Treat Windows error as exception for retry
                        if (exitCode <= -2000)
                        {
                            throw new Exception(string.Format("Custom update task exit with error code ({0}).", exitCode));
                        }
                    },
                    string.Format("Failed to run custom update task ({0}).", taskId),
                    "run custom update task again"
                );

                // A cancel chosen in the retry prompt stops the remaining tasks; the caller then
                // rolls back.
                if (_cancelIssued)
                {
                    return;
                }

                // Custom task failure is treated with warning instead of error
                if (exitCode <= -1000)
                {
                    // For a code such as -1500 the user is asked whether to go on. OK resets it to
                    // 0 and the update continues. Cancel leaves -1500, which the check below turns
                    // into FailedCustomUpdateTask.
                    StringBuilder message = new StringBuilder();
                    message.AppendFormat("Failed to run custom update task ({0}).", taskId);
                    message.AppendLine();
                    message.AppendFormat("Custom update task exit with error code ({0}).", exitCode);
                    message.AppendLine();
                    message.AppendLine();
                    message.Append("Do you want to continue the update operation?");
                    message.AppendLine();
                    message.Append("    Press [OK] to ignore the error and continue with update.");
                    message.AppendLine();
                    message.Append("    Press [Cancel] to cancel and exit updater.");

                    if (ShowMessage(message.ToString(), "Update Error", MessageBoxButtons.OKCancel) == DialogResult.OK)
                    {
                        // Reset error code to cancel out the custom task error
                        exitCode = 0;
                    }
                }

                // Codes from -999 to -1 get here unchanged and always end the run, since no prompt
                // is shown for them.
                if (exitCode < 0)
                {
                    throw new ProcessErrorException(ProcessErrorCode.FailedCustomUpdateTask, string.Format("Custom update task exit with error code ({0}).", exitCode));
                }

                SetProgressBarValue(++currProgressBar);
            }
            // The sleep is skipped on cancel so the rollback starts at once.
            if (_cancelIssued)
            {
                return;
            }

            // Wait 0.5 second after running custom commands
            System.Threading.Thread.Sleep(500);
        }

        /// <summary>
        /// Passed as a callback to ActionMgr calls that take the 20000 timeout argument, so those
        /// calls can poll the cancel flag while they run.
        /// </summary>
        private bool CheckIsCancelled()
        {
            return _cancelIssued;
        }

        /// <summary>
        /// Copies the extracted tree in three passes. The first pass copies each unmapped top-level
        /// folder recursively under the destination root and only records where each mapped folder
        /// is. The second pass copies the loose files at the source root, without recursion so no
        /// folder is copied twice. The third pass copies each recorded mapped folder recursively to
        /// its mapped destination.
        /// </summary>
        private void ApplyUpdates(string sourcePath, string destinationPath, FolderMapper folderMapper)
        {
            // The maximum counts every extracted file, including files under TEMPORARY, which the
            // passes below never copy.
            _totalFileCount = Directory.GetFiles(_updateSourcePath, "*.*", SearchOption.AllDirectories).Length;
            _totalEntryCount = 0;
            SetProgressBarParam(_totalFileCount, 0);
            SetProgressLabel("Applying updates...");

            DirectoryInfo dirInfo = new DirectoryInfo(sourcePath);

            // First, process mapped source folders
            foreach (DirectoryInfo subDirInfo in dirInfo.GetDirectories())
            {
                // A mapped folder is only recorded here; the third pass copies it.
                if (!folderMapper.ProcessDirInfo(subDirInfo))
                {
                    if (_cancelIssued)
                    {
                        return;
                    }
                    UpdateFolder(subDirInfo.FullName, Path.Combine(destinationPath, subDirInfo.Name), true);
                }
            }
            if (_cancelIssued)
            {
                return;
            }

            // Second, process non-mapped source folder
            UpdateFolder(sourcePath, destinationPath, false);
            // The cancel flag is checked between passes so a cancel during one pass skips the
            // rest.
            if (_cancelIssued)
            {
                return;
            }

            // Third, process mapped destination folders
            folderMapper.ForAllMappedFolders(
                delegate(string srcPath, string destPath)
                {
                    // Returning false once the flag is set stops ForAllMappedFolders from visiting
                    // more folders.
                    UpdateFolder(srcPath, destPath, true);
                    return !_cancelIssued;
                }
            );

            // Clear progress text
            SetDetailsLabel("");
        }

        /// <summary>
        /// Copies depth-first: when recursive, subfolders are handled before this folder's own
        /// files. The destination folder is created first if missing, and then each file is copied
        /// only when its version is at least the installed one. Each step checks the cancel flag
        /// and returns without error.
        /// </summary>
        private void UpdateFolder(string sourcePath, string destinationPath, bool recursive)
        {
            DirectoryInfo srcDirInfo = new DirectoryInfo(sourcePath);

            if (recursive)
            {
                foreach (DirectoryInfo subDirInfo in srcDirInfo.GetDirectories())
                {
                    if (_cancelIssued)
                    {
                        return;
                    }
                    UpdateFolder(subDirInfo.FullName, Path.Combine(destinationPath, subDirInfo.Name), true);
                }
            }
            if (_cancelIssued)
            {
                return;
            }

            // Creating the folder through ActionMgr lets a rollback know about the new folder.
            if (!Directory.Exists(destinationPath))
            {
                RetryableOperation(
                        delegate
                        {
                            SetDetailsLabel("Creating folder... " + destinationPath);
                            _actionMgr.DirectoryCreate(destinationPath, 20000, CheckIsCancelled);
                        },
                        string.Format("Failed to create folder '{0}'.", destinationPath),
                        "retry creating folder"
                    );
            }

            foreach (FileInfo srcFileInfo in srcDirInfo.GetFiles())
            {
                if (_cancelIssued)
                {
                    return;
                }
                string destFilepath = Path.Combine(destinationPath, srcFileInfo.Name);

                // Update file only if it has larger or equal file version
                Version srcFileVer = GetFileVersion(srcFileInfo.FullName);
                Version destFileVer = GetFileVersion(destFilepath);
                if (srcFileVer >= destFileVer)
                {
                    RetryableOperation(
                        delegate
                        {
                            SetDetailsLabel("Copying file... " + destFilepath);
                            // The deprecated folder is passed on every copy; the success path
                            // empties and deletes it at the end.
                            _actionMgr.FileCopy(srcFileInfo.FullName, destFilepath, _updaterContext.DeprecatedFolderPath, 20000, CheckIsCancelled);
                        },
                        string.Format("Failed to copy file from '{0}' to '{1}'.", srcFileInfo.FullName, destFilepath),
                        "retry copying file"
                    );
                }
                // The counter grows for every file examined, copied or not, so the bar tracks
                // files examined.
                SetProgressBarValue(++_currentFileCount);
            }
        }

        /// <summary>
        /// Given suggested file path (either without or with root directory),
        /// returns file path with root directory is found, null if file wasn't found.
        /// In the event suggested file path isn't provided, automatically detect
        /// and return most recent release note from latest update.
        /// </summary>
        private string GetValidReleaseNoteFilepath(string suggestedReleaseNoteFilepath)
        {
            // Check validity of provided file path
            string releaseNoteFilepath = suggestedReleaseNoteFilepath;
            // A suggested path that is empty or null goes straight to the folder scan below.
            if (!string.IsNullOrEmpty(releaseNoteFilepath))
            {
                if (!Path.IsPathRooted(releaseNoteFilepath))
                {
                    // A relative release note path is resolved against the update root.
                    releaseNoteFilepath = Path.Combine(_updaterContext.UpdateRootPath, releaseNoteFilepath);
                }
                // A path to a file that does not exist is dropped, so the folder scan below runs
                // instead.
                if (!File.Exists(releaseNoteFilepath))
                {
                    releaseNoteFilepath = null;
                }
            }

            // If no specific release note file to view, automatically detect latest one from "ReleaseNotes" folder
            if (string.IsNullOrEmpty(releaseNoteFilepath))
            {
                // Only the top level of the ReleaseNotes folder is searched, for *.pdf and *.txt
                // files.
                string releaseNotePath = Path.Combine(_updaterContext.UpdateRootPath, "ReleaseNotes");
                if (Directory.Exists(releaseNotePath))
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(releaseNotePath);

                    // Get latest PDF release note filepath (in reverse alphabetical order, so will be sorted by date since they are all yyyyMMdd)
                    List<FileInfo> releaseNoteInfoList_pdf = new List<FileInfo>(dirInfo.GetFiles("*.pdf"));
                    releaseNoteInfoList_pdf.Sort(delegate(FileInfo fileInfo1, FileInfo fileInfo2)
                    {
                        // Arguments are swapped to sort by file name in descending order, so index
                        // 0 holds the name that sorts last.
                        return fileInfo2.Name.CompareTo(fileInfo1.Name);
                    });

                    // Get latest TXT release note filepath (in reverse alphabetical order, so will be sorted by date since they are all yyyyMMdd)
                    List<FileInfo> releaseNoteInfoList_txt = new List<FileInfo>(dirInfo.GetFiles("*.txt"));
                    releaseNoteInfoList_txt.Sort(delegate(FileInfo fileInfo1, FileInfo fileInfo2)
                    {
                        return fileInfo2.Name.CompareTo(fileInfo1.Name);
                    });

                    if ((releaseNoteInfoList_pdf.Count > 0) &&
                        (releaseNoteInfoList_txt.Count > 0))
                    {
                        // When both kinds exist, the last eight characters of each name without
                        // its extension are compared. A name shorter than eight characters yields
                        // an empty string, which sorts below any eight-character tail.
                        string releaseNoteFileName_pdf = Path.GetFileNameWithoutExtension(releaseNoteInfoList_pdf[0].Name);
                        string releaseNoteDate_pdf = string.Empty;
                        if (releaseNoteFileName_pdf.Length >= 8)
                        {
                            releaseNoteDate_pdf = releaseNoteFileName_pdf.Substring(releaseNoteFileName_pdf.Length - 8);
                        }
                        string releaseNoteFileName_txt = Path.GetFileNameWithoutExtension(releaseNoteInfoList_txt[0].Name);
                        string releaseNoteDate_txt = string.Empty;
                        if (releaseNoteFileName_txt.Length >= 8)
                        {
                            releaseNoteDate_txt = releaseNoteFileName_txt.Substring(releaseNoteFileName_txt.Length - 8);
                        }
                        // Ties go to the PDF: tails "12345678" and "12345678" pick the PDF, while
                        // a TXT ending in "12345679" wins over it.
                        if (releaseNoteDate_pdf.CompareTo(releaseNoteDate_txt) >= 0)
                        {
                            releaseNoteFilepath = releaseNoteInfoList_pdf[0].FullName;
                        }
                        else
                        {
                            releaseNoteFilepath = releaseNoteInfoList_txt[0].FullName;
                        }
                    }
                    else if (releaseNoteInfoList_pdf.Count > 0)
                    {
                        releaseNoteFilepath = releaseNoteInfoList_pdf[0].FullName;
                    }
                    else if (releaseNoteInfoList_txt.Count > 0)
                    {
                        releaseNoteFilepath = releaseNoteInfoList_txt[0].FullName;
                    }
                }
            }
            // Null when neither the suggestion nor the folder gives an existing file.
            return releaseNoteFilepath;
        }

        /// <summary>
        /// Parses the FileVersion text with Version. No version resource (null text), text that
        /// Version cannot parse, or a missing file all give 0.0.0.0. A two-part "1.2" parses with
        /// build and revision left at -1, so it compares lower than 1.2.0.0.
        /// </summary>
        private Version GetFileVersion(string filepath)
        {
            try
            {
                System.Diagnostics.FileVersionInfo verInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(filepath);
                return new Version(verInfo.FileVersion);
            }
            catch
            {
                return new Version(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Builds a new ProcessFinder on each call, so every scan reflects the processes running at
        /// that moment. Matches for all paths go into one list, and an empty list means no process
        /// was found for any affected file.
        /// </summary>
        private DistinctProcessList GetAffectedProcessesByFilepathList(List<string> filepathList)
        {
            DistinctProcessList affectedProcesses = new DistinctProcessList();
            ProcessFinder processFinder = new ProcessFinder(true);
            foreach (string filepath in filepathList)
            {
                affectedProcesses.AddRange(processFinder.GetProcessesByModuleFilepath(filepath));
            }
            return affectedProcesses;
        }

        private delegate void RetryableOperationDelegate();
        /// <summary>
        /// Repeats the operation until it returns normally or the cancel flag is set.
        /// OperationCanceledException goes straight back to the top check and reruns the operation
        /// if the flag is not set. Any other exception shows a Retry/Cancel prompt, and the loop
        /// then runs the operation again unless the user confirmed a cancel. The method returns the
        /// same way after success and after cancel, so callers must test _cancelIssued afterwards.
        /// </summary>
        private void RetryableOperation(RetryableOperationDelegate retryableOperation, string errorMessage, string retryAction)
        {
            while (true)
            {
                if (_cancelIssued)
                {
                    return;
                }
                
                try
                {
                    retryableOperation();
                }
                catch (OperationCanceledException)
                {
                    // _cancelIssued is (expected to be) already set. Just continue to top of loop.
                    continue;
                }
                catch (Exception ex)
                {
                    string message = errorMessage + Environment.NewLine + ex.Message;

                    ErrorPromptForRetry(message, retryAction);
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Only the Cancel button leads to IssueCancelCommand, which still asks for a second
        /// confirmation. Retry, or declining that confirmation, lets the caller's loop run the
        /// operation again.
        /// </summary>
        private void ErrorPromptForRetry(string errorMessage, string retryAction)
        {
            StringBuilder message = new StringBuilder();
            message.Append(errorMessage);
            message.AppendLine();
            message.AppendLine();
            message.Append("Do you want to retry the operation?");
            message.AppendLine();
            message.AppendFormat("    Press [Retry] to {0}.", retryAction);
            message.AppendLine();
            message.Append("    Press [Cancel] to cancel and exit updater.");

            if (ShowMessage(message.ToString(), "Update Error", MessageBoxButtons.RetryCancel) == DialogResult.Cancel)
            {
                IssueCancelCommand();
            }
        }

        /// <summary>
        /// updateSource names a folder or a single file inside the extracted content, for example
        /// "COMMON\\UpdateService". When it is absent, the service is left running and not added to
        /// the restart list. It is recorded for a restart only after the stop succeeds, so retries
        /// after a failed stop never add duplicates.
        /// </summary>
        private void StopServiceIfUpdateAvailable(string serviceName, string updateSource)
        {
            if (_cancelIssued)
            {
                return;
            }
            RetryableOperation(
                delegate
                {
                    // Check to see if there is any new file to install before stopping it
                    string folderToCheck = Path.Combine(_updateSourcePath, updateSource);
                    if (Directory.Exists(folderToCheck) ||
                        File.Exists(folderToCheck))
                    {
                        SetDetailsLabel("Stopping service..." + serviceName);
                        _actionMgr.ServiceSetStatus(serviceName, null, ServiceControllerStatus.Stopped, 20000, CheckIsCancelled);
                        _serviceToStartList.Add(new ServiceToStartEntry(serviceName, ServiceControllerStatus.Stopped));
                        SetDetailsLabel("");
                    }
                },
                string.Format("Failed to stop service '{0}'.", serviceName),
                "retry stopping the service"
            );
        }

        private void StartAllRequiredServices()
        {
            // The maximum is the number of stopped services; with no stopped services the bar is
            // set to 0 of 0.
            SetProgressBarParam(_serviceToStartList.Count, 0);
            SetProgressLabel("Starting Services...");

            int currProgressCount = 0;
            foreach (ServiceToStartEntry entry in _serviceToStartList)
            {
                if (_cancelIssued)
                {
                    return;
                }

                RetryableOperation(
                    delegate
                    {
                        SetDetailsLabel("Starting service..." + entry.ServiceName);
                        // Each service is started with the same 20000 timeout argument and cancel
                        // callback used when it was stopped.
                        _actionMgr.ServiceSetStatus(entry.ServiceName, entry.OriginalStatus, ServiceControllerStatus.Running, 20000, CheckIsCancelled);
                    },
                    string.Format("Failed to start service '{0}'.", entry.ServiceName),
                    "retry starting the service"
                );

                SetProgressBarValue(++currProgressCount);
            }
            SetDetailsLabel("");
        }

        /// <summary>
        /// Raised by DotNetZip on the worker thread during ExtractAll. On cancel it sets e.Cancel
        /// to stop the extraction. Otherwise it registers each extracted folder or file with
        /// ActionMgr as temporary, so both Rollback and Cleanup can remove it.
        /// </summary>
        private void ZipExtractProgress(object sender, ExtractProgressEventArgs e)
        {
            // Handle user cancellation
            if (_cancelIssued)
            {
                SetCancellingUpdate();
                e.Cancel = true;
                return;
            }

            // Update progress UI
            if (e.CurrentEntry != null)
            {
                // Record newly extracted file/folder so they could be removed upon cancel
                if (e.CurrentEntry.IsDirectory)
                {
                    _actionMgr.AddTempFolder(Path.Combine(_updateSourcePath, e.CurrentEntry.FileName));
                }
                else
                {
                    _actionMgr.AddTempFile(Path.Combine(_updateSourcePath, e.CurrentEntry.FileName));
                }
                // The package's own count is added to the entries of earlier packages, keeping the
                // bar on one scale across all packages.
                SetProgressBarValue(_extractedBaseCount + e.EntriesExtracted);
                SetDetailsLabel("Extracting... " + e.CurrentEntry.FileName);
            }
            else
            {
                SetDetailsLabel("Extracting...");
            }
        }

        /// <summary>
        /// Called from the UI thread (button, closing) and from the worker (retry prompts, process
        /// lister). ShowMessage marshals the prompt to the UI thread either way. Once the flag is
        /// set, further calls show no prompt.
        /// </summary>
        private void IssueCancelCommand()
        {
            if (!_cancelIssued)
            {
                // Confirms user intention of cancelling update
                if (ShowMessage("Are you sure you want to cancel update?", "Confirm Cancel Update", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    _cancelIssued = true;
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. Rollback comes first and Cleanup second, each in its own try:
        /// a rollback failure is shown to the user, while a cleanup failure is only logged. The
        /// dialog always closes with Cancel afterwards.
        /// </summary>
        private void CancelUpdate()
        {
            // Disable progress bar
            SetProgressBarMarqueeStyle();
            SetDetailsLabel("");

            // Rollback any changes
            try
            {
                SetProgressLabel("Cancelling... Please wait..." + Environment.NewLine + "Rolling back update changes...");
                _actionMgr.Rollback();
            }
            catch (Exception ex)
            {
                Logger.LogError("Failed to rollback update changes." + Environment.NewLine + ex.ToString());
                ShowMessage("Failed to rollback update changes." + Environment.NewLine + ex.Message, "Update Error");
            }

            // Cleanup any temporary files
            try
            {
                SetProgressLabel("Cancelling... Please wait..." + Environment.NewLine + "Cleaning-up temporary files...");
                _actionMgr.Cleanup();
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Failed to cleanup temporary files." + Environment.NewLine + ex.ToString());
            }

            SetProgressLabel("Cancelling... Please wait...");

            // Wait a bit for UI display purpose
            System.Threading.Thread.Sleep(500);

            CloseDialog(DialogResult.Cancel);
        }

        #region Cross-Thread UI Operations

        private delegate DialogResult ShowMessageDelegate2(string message, string caption);
        /// <summary>
        /// From the worker, Invoke re-enters this same method on the UI thread and blocks the
        /// worker until the box is closed, returning the user's choice. Passing this as owner keeps
        /// the box modal over the dialog.
        /// </summary>
        private DialogResult ShowMessage(string message, string caption)
        {
            if (InvokeRequired)
            {
                // Invoke on thread owning control
                return (DialogResult)Invoke(new ShowMessageDelegate2(ShowMessage), message, caption);
            }
            return MessageBox.Show(this, message, caption);
        }

        private delegate DialogResult ShowMessageDelegate3(string message, string caption, MessageBoxButtons buttons);
        /// <summary>
        /// Same marshalling as the two-argument overload, with the chosen buttons. The returned
        /// DialogResult tells the worker which button was pressed.
        /// </summary>
        private DialogResult ShowMessage(string message, string caption, MessageBoxButtons buttons)
        {
            if (InvokeRequired)
            {
                // Invoke on thread owning control
                return (DialogResult)Invoke(new ShowMessageDelegate3(ShowMessage), message, caption, buttons);
            }
            return MessageBox.Show(this, message, caption, buttons);
        }

        private delegate DialogResult ShowBlockingProcessListerDelegate(List<string> affectedFilepathList, IEnumerable<Process> initialAffectedProcesses);
        /// <summary>
        /// A new lister is built on the UI thread for each round of the process loop in
        /// UpdateThread, seeded with that round's scan result.
        /// </summary>
        private DialogResult ShowBlockingProcessLister(List<string> affectedFilepathList, IEnumerable<Process> initialAffectedProcesses)
        {
            if (InvokeRequired)
            {
                // Invoke on thread owning control
                return (DialogResult)Invoke(new ShowBlockingProcessListerDelegate(ShowBlockingProcessLister), affectedFilepathList, initialAffectedProcesses);
            }
            BlockingProcessLister blockingProcessLister = new BlockingProcessLister(affectedFilepathList, initialAffectedProcesses);
            return blockingProcessLister.ShowDialog(this);
        }

        private delegate void CloseDialogDelegate(DialogResult dialogResult);
        /// <summary>
        /// _closeIssued is set before Close so OnClosing lets this close through. DialogResult is
        /// what the code that showed this form receives.
        /// </summary>
        private void CloseDialog(DialogResult dialogResult)
        {
            if (InvokeRequired)
            {
                // Invoke on thread owning control
                Invoke(new CloseDialogDelegate(CloseDialog), dialogResult);
                return;
            }
            this._closeIssued = true;
            this.DialogResult = dialogResult;
            Close();
        }

        private delegate void SetCancellingUpdateDelegate();
        /// <summary>
        /// Only changes the main label; the worker's CancelUpdate shows the detailed rollback
        /// messages afterwards.
        /// </summary>
        private void SetCancellingUpdate()
        {
            if (InvokeRequired)
            {
                // Invoke on thread owning control
                Invoke(new SetCancellingUpdateDelegate(SetCancellingUpdate));
                return;
            }
            uxProgressLabel.Text = "Cancelling... Please wait...";
        }

        private delegate void SetUpdateCompletedUiDelegate();
        /// <summary>
        /// Disabling the button stops cancel requests from the button. Window close attempts still
        /// go through OnClosing.
        /// </summary>
        private void SetUpdateCompletedUi()
        {
            if (InvokeRequired)
            {
                // Invoke on thread owning control
                Invoke(new SetUpdateCompletedUiDelegate(SetUpdateCompletedUi));
                return;
            }
            uxCancel.Enabled = false;
        }

        private delegate void SetProgressBarMarqueeStyleDelegate();
        /// <summary>
        /// Marquee style shows activity without a value while rollback or cleanup runs.
        /// </summary>
        private void SetProgressBarMarqueeStyle()
        {
            if (uxProgressBar.InvokeRequired)
            {
                // Invoke on thread owning control
                uxProgressBar.Invoke(new SetProgressBarMarqueeStyleDelegate(SetProgressBarMarqueeStyle));
                return;
            }
            uxProgressBar.Style = ProgressBarStyle.Marquee;
        }

        private delegate void SetProgressBarParamDelegate(int maxValue, int initValue);
        /// <summary>
        /// Switches back to continuous style and sets a new range. Call it before
        /// SetProgressBarValue whenever the scale changes.
        /// </summary>
        private void SetProgressBarParam(int maxValue, int initValue)
        {
            if (uxProgressBar.InvokeRequired)
            {
                // Invoke on thread owning control
                uxProgressBar.Invoke(new SetProgressBarParamDelegate(SetProgressBarParam), maxValue, initValue);
                return;
            }
            uxProgressBar.Style = ProgressBarStyle.Continuous;
            uxProgressBar.Maximum = maxValue;
            uxProgressBar.Value = initValue;
        }

        private delegate void SetProgressBarValueDelegate(int value);
        /// <summary>
        /// ProgressBar rejects a value outside 0..Maximum with ArgumentOutOfRangeException, so the
        /// maximum set by SetProgressBarParam must cover every value passed here.
        /// </summary>
        private void SetProgressBarValue(int value)
        {
            if (uxProgressBar.InvokeRequired)
            {
                // Invoke on thread owning control
                uxProgressBar.Invoke(new SetProgressBarValueDelegate(SetProgressBarValue), value);
                return;
            }
            uxProgressBar.Value = value;
        }

        private delegate void SetProgressLabelDelegate(string text);
        private void SetProgressLabel(string text)
        {
            if (uxProgressLabel.InvokeRequired)
            {
                // Invoke on thread owning control
                uxProgressLabel.Invoke(new SetProgressLabelDelegate(SetProgressLabel), text);
                return;
            }
            uxProgressLabel.Text = text;
        }

        private delegate void SetDetailsLabelDelegate(string text);
        private void SetDetailsLabel(string text)
        {
            if (uxProgressLabel.InvokeRequired)
            {
                // Invoke on thread owning control
                uxDetailsLabel.Invoke(new SetDetailsLabelDelegate(SetDetailsLabel), text);
                return;
            }
            uxDetailsLabel.Text = text;
        }

        #endregion


        #region UI Declaration

        /// <summary>
        /// Designer container released in Dispose. InitializeComponent adds nothing to it, so it
        /// stays null here.
        /// </summary>
        private IContainer components = null;
        private Label uxProgressLabel;
        private ProgressBar uxProgressBar;
        private Button uxCancel;
        private Label uxDetailsLabel;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.uxProgressLabel = new System.Windows.Forms.Label();
            this.uxProgressBar = new System.Windows.Forms.ProgressBar();
            this.uxCancel = new System.Windows.Forms.Button();
            this.uxDetailsLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // uxProgressLabel
            // 
            this.uxProgressLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.uxProgressLabel.AutoEllipsis = true;
            this.uxProgressLabel.Location = new System.Drawing.Point(12, 9);
            this.uxProgressLabel.Name = "uxProgressLabel";
            this.uxProgressLabel.Size = new System.Drawing.Size(360, 35);
            this.uxProgressLabel.TabIndex = 2;
            this.uxProgressLabel.Text = "Preparing to apply updates...";
            this.uxProgressLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // uxProgressBar
            // 
            this.uxProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.uxProgressBar.Location = new System.Drawing.Point(12, 47);
            this.uxProgressBar.Name = "uxProgressBar";
            this.uxProgressBar.Size = new System.Drawing.Size(360, 23);
            this.uxProgressBar.TabIndex = 3;
            // 
            // uxCancel
            // 
            this.uxCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.uxCancel.Location = new System.Drawing.Point(297, 107);
            this.uxCancel.Name = "uxCancel";
            this.uxCancel.Size = new System.Drawing.Size(75, 23);
            this.uxCancel.TabIndex = 4;
            this.uxCancel.Text = "Cancel";
            this.uxCancel.UseVisualStyleBackColor = true;
            this.uxCancel.Click += new System.EventHandler(this.uxCancel_Click);
            // 
            // uxDetailsLabel
            // 
            this.uxDetailsLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.uxDetailsLabel.AutoEllipsis = true;
            this.uxDetailsLabel.Location = new System.Drawing.Point(12, 73);
            this.uxDetailsLabel.Name = "uxDetailsLabel";
            this.uxDetailsLabel.Size = new System.Drawing.Size(360, 31);
            this.uxDetailsLabel.TabIndex = 5;
            // 
            // UpdateExecutor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 142);
            this.Controls.Add(this.uxDetailsLabel);
            this.Controls.Add(this.uxCancel);
            this.Controls.Add(this.uxProgressLabel);
            this.Controls.Add(this.uxProgressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateExecutor";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Application Updater";
            this.ResumeLayout(false);

        }

        #endregion

        #endregion
    }
}
