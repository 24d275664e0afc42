using System;

namespace BRIRITOR.SelriLix.BackupService
{
    /// <summary>
    /// Backup Information
    /// </summary>
    public class BackupInfo
    {
        //Private variables
        private string sName;
        /// <summary>
        /// Source folder to copy.
        /// </summary>
        private string sPath;
        /// <summary>
        /// Root under which dated backup folders are created.
        /// </summary>
        private string sDestinationPath;
        /// <summary>
        /// Daily start time as text; only its hour and minute are used.
        /// </summary>
        private string sStartTime;
        //Public accessors
        public string companyName
        {
            // Appended to the date to name the backup folder.
            get { return sName; }
            set { sName = value; }
        }
        /// <summary>
        /// Full file path name
        /// </summary>
        public string Path
        {
            get { return sPath; }
            set { sPath = value; }
        }
        /// <summary>
        /// Destination folder path
        /// </summary>
        public string DestinationPath
        {
            get { return sDestinationPath; }
            set { sDestinationPath = value; }
        }
        /// <summary>
        /// start date and time
        /// </summary>
        public string StartTime
        {
            get { return sStartTime; }
            set { sStartTime = value; }
        }
        /// <summary>
        /// Constructor for the BackupInfo Object
        /// </summary>
        /// <param name="SName">Company Name</param>
        /// <param name="SPath">File Path</param>
        /// <param name="SDestinationPath">Destination Path</param>
        /// <param name="SStartTime">Start Time</param>
        public BackupInfo(string SName, string SPath, string SDestinationPath, string SStartTime)
        {
            companyName = SName;
            Path = SPath;
            DestinationPath = SDestinationPath;
            StartTime = SStartTime;
        }
    }
}
