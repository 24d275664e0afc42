using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Threading;
using System.IO;
using System.Reflection;
using BRIRITOR.SelriLix.BRIRITORLogger;
using BRIRITOR.SelriLix.ScheduledJob;


namespace BRIRITOR.SelriLix.BackupService
{
    /// <summary>
    /// Scheduled job that copies each configured folder into a dated backup folder once its daily
    /// start time has passed, then prunes old logs and backups.
    /// </summary>
    public class BackupServiceJob : Job
    {
        List<BackupInfo> listBackupInfo = new List<BackupInfo>();
        DateTime _backupTimestamp = new DateTime();
        int _maxFolderLevel = 5;
        private bool _backupHasBeenRun;

        //In the run method we will store the code that performs the logic for the backup job
        public override void run()
        {
            // Order matters: the backup list must be loaded before copying, and the status is
            // saved only after a copy succeeded.
            LoadBackupJob();
            BackupFiles();
            CheckStatusBeforeSave();
            RemoveOldLogFiles();
            // Runs on every call, even when no backup was due, so pruning does not wait for a
            // start time.
            RemoveOldBackupFolder();
        }

        private void LoadBackupJob()
        {

            string path = null;
            int i = 0;

            // Load backup.xml
            //----------------
            // CodeBase is a URI; its LocalPath is the plain path of the service.
            string configPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath) + "\\" + _jobInfo.ConfigFilePath;
            if (!File.Exists(configPath))
            {
                ServiceLogger.InsertErrorLog("<<SelriLix>>", "Jobs.Xml file could not be found: " + configPath);
                return;
            }

            try
            {
                //Load the job config file using XmlTextReader
                XmlTextReader reader = new XmlTextReader(configPath);
                // No resolver, so no external entities or DTDs are fetched while parsing the
                // config.
                reader.XmlResolver = null;
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(reader);

                XmlNodeList nodeList = xmlDoc.GetElementsByTagName("add");
                foreach (XmlNode node in nodeList)
                {
                    // Assumes every "add" element has a "key" attribute; one without it throws and
                    // ends loading through the catch below.
                    string key = node.Attributes[("key")].InnerText;
                    if (key.Equals("BackupService"))
                    {
                        // The index i matches the position in the same "add" list being looped
                        // over, so this reads the value of the matching node.
                        path = xmlDoc.GetElementsByTagName("add")[i].Attributes[("value")].InnerText;
                        break;
                    }
                    i += 1;
                }
                if (reader != null)
                    reader.Close();

                // Load backup file (file extension - xmlextension)
                //-------------------------------------------------
                if (File.Exists(path))
                {
                    BackupReader backup = new BackupReader(path);
                    listBackupInfo = backup.GetBackup();
                }
                else
                {
                    ServiceLogger.InsertErrorLog("<<SelriLix>>", "backup.xml could not be found : " + path);
                }
            }
            catch (FileNotFoundException ex)
            {
                ServiceLogger.InsertErrorLog("<<SelriLix>>", ex.Message);
            }
            catch (Exception ex)
            {
                ServiceLogger.InsertErrorLog("<<SelriLix>>", ex.Message);
            }
        }
        
        private void BackupFiles()
        {
            DateTime _timeNow = DateTime.Now;
            // Seconds are dropped so the timestamp saved to the jobs file matches the minute-level
            // start times it is compared with.
            _backupTimestamp = new DateTime(_timeNow.Year, _timeNow.Month, _timeNow.Day, _timeNow.Hour, _timeNow.Minute, 0);

            _backupHasBeenRun = false;
            foreach (BackupInfo backup in listBackupInfo)
            {
                // StartTime is parsed with the current culture; an unparsable value throws out of
                // the loop and stops every later backup in the list.
                DateTime startTime = System.Convert.ToDateTime(backup.StartTime);
                // Only the hour and minute of the configured time are kept, moved onto today, e.g.
                // "02:30" becomes today at 02:30.
                startTime = new DateTime(_timeNow.Year, _timeNow.Month, _timeNow.Day, startTime.Hour, startTime.Minute, 0);

                // If job has been executed after start time then no need to backup again
                if (_jobInfo.StartTime >= startTime)
                    continue;

                // Job scheduled time comes before the start time then it should not backup yet!
                if (_backupTimestamp < startTime)
                    if (_jobInfo.StartTime.AddHours(24) >= _backupTimestamp)
                        continue;
                                    
                #region Basic setup

                string sPath = backup.Path;
                
                // Path the files will be move to
                DateTime Today = DateTime.Now;
                // The yyyyMMdd prefix is what the pruning step parses back, e.g. 20240105 plus the
                // company name.
                string sDate = Today.ToString("yyyyMMdd");

                StringBuilder sbNewFolder = new StringBuilder();
                sbNewFolder.Append(backup.DestinationPath);
                sbNewFolder.Append("\\");
                sbNewFolder.Append(_jobInfo.Name);
                sbNewFolder.Append("\\");
                sbNewFolder.Append(sDate);
                sbNewFolder.Append(backup.companyName);
                string sCompanyName = sDate + backup.companyName;
                DirectoryInfo dir = new DirectoryInfo(sPath);
                DirectoryInfo directoryNewFolder = new DirectoryInfo(sbNewFolder.ToString());

                if (!Directory.Exists(sbNewFolder.ToString()))
                {
                    ServiceLogger.InsertErrorLog("<<SelriLix>>", "Create a backup directory ( " + sCompanyName + " )");
                    Directory.CreateDirectory(sbNewFolder.ToString());
                }

                #endregion
                #region backup database
                string currentFile = null;
                try
                {
                    // An empty source folder gives no entries, so nothing is copied, yet the backup
                    // is still marked as run.
                    string[] files = Directory.GetFileSystemEntries(sPath);
                    foreach (string file in files)
                    {
                        currentFile = file;
                        ServiceLogger.InsertActivityLog(ServiceLogger.SelriLixEventID.Backup, currentFile, "Starting to backup to " + sbNewFolder.ToString());

                        // The whole folder is copied once per entry found, but files that already
                        // exist in the destination are skipped, so later passes copy nothing new.
                        CopyDirectory (dir, directoryNewFolder, 0, _maxFolderLevel);
                        ServiceLogger.InsertActivityLog(ServiceLogger.SelriLixEventID.Success, currentFile, "Backup to " + sbNewFolder.ToString() + " successful");
                    }
                    // Set once any folder copies without throwing; a failure in one folder does
                    // not clear a success from another.
                    _backupHasBeenRun = true;
                }
                catch (Exception ex)
                {
                    ServiceLogger.InsertErrorLog("<<SelriLix>>", "Error moving file " + currentFile + " : " + ex.Message);
                }
                #endregion
            }
        }

       

        /// <summary>
        /// If file is being used by another process, it cannot be deleted or renamed.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool IsFileUsedbyAnotherProcess(string filename)
        {

            FileStream fs = null;
            try
            {
                // Opening with FileShare.None fails with IOException while any other handle is
                // open, which is taken as "in use".
                fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                return true;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
            //file is not locked
            return false;
        }


        /// <summary>
        /// Check that update to jobs.xml file is not being used by another process before attempting to save status
        /// </summary>
        private void CheckStatusBeforeSave()
        {
            bool SaveResutls = false;
            int count = 0;
            //job has not run successfully so there is no point in updating job.xml
            if (!_backupHasBeenRun)
                return;

            //job file does not exist
            if (!File.Exists(_jobInfo.DocPath))
                return;

            // Retries about 11 times with 100 ms pauses, roughly one second, and gives up without
            // saving if the file stays locked.
            do
            {
                if (!IsFileUsedbyAnotherProcess(_jobInfo.DocPath))
                {
                    SaveResutls = SaveStatus();
                    return;
                }

                Thread.Sleep(100);

                count++;

                if (count > 10)
                    return;

            } while (SaveResutls == false);
        }

        /// <summary>
        /// Save the last run date and time of the job to the jobs file
        /// </summary>
        /// <returns></returns>
        private bool SaveStatus()
        {
            String path = _jobInfo.DocPath;

            //Create XML creation tool
            XmlDocument xmlDoc = null;
            xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(_jobInfo.DocPath);

            // Saved as dd/MM/yyyy and HH:mm, e.g. 5 Jan 2024 14:07 becomes "05/01/2024" and
            // "14:07".
            string Date = String.Format("{0:d02}/{1:d02}/{2:d04}", _backupTimestamp.Day, _backupTimestamp.Month, _backupTimestamp.Year); 
            String Time = String.Format("{0:d02}:{1:d02}", _backupTimestamp.Hour, _backupTimestamp.Minute);

            // Edit the values
            try
            {
                // Other setting for only one record!

                XmlElement xmlelem = xmlDoc.DocumentElement;
                // The job name is placed directly into the XPath; a name containing an apostrophe
                // breaks the query.
                XmlNode oldXmlNode = xmlelem.SelectSingleNode("/Jobs/Job[Name='" + _jobInfo.Name + "']");
                XmlElement newXmlNode = xmlDoc.CreateElement("Job");

                // The whole Job element is rebuilt, so any child not listed here is lost; values
                // are inserted as raw XML text, not escaped.
                newXmlNode.InnerXml = "<Name>" + _jobInfo.Name + "</Name><Class>" + _jobInfo.ClassName + "</Class><ConfigFile>" + _jobInfo.ConfigFilePath +
                                       "</ConfigFile><Date>" + Date + "</Date><Time>" + Time + "</Time><Frequency>" + _jobInfo.Frequency + "</Frequency>";

                // Throws if no matching Job node was found, which is logged and returns false.
                xmlelem.ReplaceChild(newXmlNode, oldXmlNode);
                xmlDoc.Save(path);

                ServiceLogger.InsertActivityLog(ServiceLogger.SelriLixEventID.Success, _jobInfo.Name, "Success");

                xmlDoc = null;
                return true;
            }
            catch (Exception ex)
            {
                ServiceLogger.InsertErrorLog("Unable to update XML", ex.Message); 
            }
            finally
            {
                xmlDoc = null;
            }
            return false;
        }

          /// <summary>
          /// Copies up to maxLevel folder levels deep; at the limit the destination folder is
          /// created but left empty.
          /// </summary>
          private static void CopyDirectory(DirectoryInfo source, DirectoryInfo destination, int level, int maxLevel)
        {
            //Create all of the directories
            int newLevel = level + 1;

            if (!destination.Exists)
            {
                destination.Create();
            }

            if (newLevel > maxLevel)
            {
                return;
            }
            
            // Copy all current folder files into a new directory
            FileInfo[] files = source.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destination.FullName, file.Name);
                // Existing files are never overwritten, so rerunning on the same day keeps the
                // first copy.
                if (!File.Exists(temppath))
                {
                    file.CopyTo(temppath);
                }
            }

            // Copy and recurse subdirectories, each being copied into a new directory
            DirectoryInfo[] subdirs = source.GetDirectories();

            foreach (DirectoryInfo childDir in subdirs)
            {
                string temppath = Path.Combine(destination.FullName, childDir.Name);
                CopyDirectory(childDir, new DirectoryInfo(temppath), newLevel, maxLevel);
            }
        }

          #region Remove old Folder
        //Remove old .log files
        public void RemoveOldLogFiles()
        {
            ServiceLogger.RemoveOldLogFile(ServiceLogger.LogType.ErrorLog);
            ServiceLogger.RemoveOldLogFile(ServiceLogger.LogType.ActivityLog);
        }

        /// <summary>
        /// Remove backup folder older than 1 week
        /// </summary>
        private void RemoveOldBackupFolder()
        {
            try
            {
                foreach (BackupInfo backup in listBackupInfo)
                {
                    #region Basic Setup

                    StringBuilder sbRemoveFolder = new StringBuilder();
                    sbRemoveFolder.Append(backup.DestinationPath);
                    sbRemoveFolder.Append("\\");
                    sbRemoveFolder.Append(_jobInfo.Name);
                    sbRemoveFolder.Append("\\");
                    string sPath = sbRemoveFolder.ToString();
                    

                    DirectoryInfo oDir = new DirectoryInfo(sPath);
                    if (!oDir.Exists)
                        continue;
                    DirectoryInfo[] subdirs = oDir.GetDirectories();

                    foreach (DirectoryInfo subdir in subdirs)
                    {
                        // Skips any subfolder name shorter than 8 characters or not starting
                        // with digits.
                        if (subdir.Name.Length < 8)
                            continue;
                        string sFolderName = subdir.Name.Substring(0, 8);

                        Int32 folderName;
                        if (!Int32.TryParse(sFolderName, out folderName))
                            continue;
                        // Comparing yyyyMMdd as integers keeps date order, e.g. 20240105 <
                        // 20240112.
                        string backup7days = DateTime.Today.AddDays(-7).ToString("yyyyMMdd");
                        Int32 backupTime = Convert.ToInt32(backup7days);

                    #endregion

                        // A folder dated exactly 7 days ago is kept; only older ones are deleted.
                        if (folderName < backupTime)
                        {
                            // Directory has files?
                            if (Directory.Exists(subdir.FullName))
                            {
                                // Delete all subFolders files 
                                DeleteFoldrFiles(subdir.FullName);

                                // Delete all subfolders
                                DeleteSubFolder(subdir.FullName);

                                // Delete the current folder
                                Directory.Delete(subdir.FullName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceLogger.InsertErrorLog("Backup Services: Error of removing old backup folder", ex.Message);
            }
        }

        /// <summary>
        /// Empties each child depth first, because Directory.Delete without recursion only removes
        /// empty folders.
        /// </summary>
        private void DeleteSubFolder(string dirName)
        {
            // Deleting thr sub folder from the directory
            DirectoryInfo dir = new DirectoryInfo(dirName);
            DirectoryInfo[] subdirs = dir.GetDirectories();

            // Recursive function to delete directories
            foreach (DirectoryInfo subdir in subdirs)
            {
                // Delete all folder files one at one at a time
                DeleteFoldrFiles(subdir.FullName);

                // Delete child directory of child directory
                DeleteSubFolder(subdir.FullName);

                // Delete the current directory/folder
                /* CAUTION: if any control misses to delete it own all files and folder then Directory.Delete
                 *          will throw an error because Directory.Delete only allows you to delete Empty Folder(s)*/
                Directory.Delete(subdir.FullName);
            }
        }

        /// <summary>
        /// Stops at the first file that cannot be deleted; the error is logged and the later folder
        /// delete then fails.
        /// </summary>
        private void DeleteFoldrFiles(string dirName)
        {
            try
            {
                string[] files = Directory.GetFiles(dirName);
                foreach (string file in files)
                {
                    FileInfo fi = new FileInfo(file);
                    //Delete all the files individually from the folder.
                    fi.Delete();
                }
            }
            catch (Exception ex)
            {
                ServiceLogger.InsertErrorLog("Backup Services: Error of deleting files in a folder ", ex.Message);
            }
        }
        #endregion
    }
}
