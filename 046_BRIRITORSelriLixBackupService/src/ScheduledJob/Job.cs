using System;

namespace BRIRITOR.SelriLix.ScheduledJob
{
    /// <summary>
    /// Base of the jobs the SelriLix service creates from their class name and runs when due.
    /// </summary>
    public abstract class Job
    {
        protected JobInfo _jobInfo;

        public void Execute(JobInfo jobInfo)
        {
            _jobInfo = jobInfo;
            run();
        }

        public abstract void run();
    }
}
