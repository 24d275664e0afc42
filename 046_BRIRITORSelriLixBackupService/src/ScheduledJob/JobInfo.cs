using System;

namespace BRIRITOR.SelriLix.ScheduledJob
{
    /// <summary>
    /// One /Jobs/Job entry of the jobs file, as the service hands it to its job.
    /// </summary>
    public class JobInfo
    {
        public string Name;
        public string ClassName;
        /// <summary>
        /// ConfigFile, relative to the service's folder.
        /// </summary>
        public string ConfigFilePath;
        /// <summary>
        /// Full path of the jobs file the job writes its last run back to.
        /// </summary>
        public string DocPath;
        /// <summary>
        /// Date and Time of the last run.
        /// </summary>
        public DateTime StartTime;
        /// <summary>
        /// Minutes between runs.
        /// </summary>
        public int Frequency;
    }
}
