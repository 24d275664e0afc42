using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Xml;
using BRIRITOR.SelriLix.BRIRITORLogger;
using BRIRITOR.SelriLix.ScheduledJob;

namespace BRIRITOR.SelriLix
{
    /// <summary>
    /// The SelriLix service: every minute reads Jobs.xml next to the service and runs each job
    /// whose last run (Date, Time) is Frequency minutes past.
    /// </summary>
    public class SelriLixService : ServiceBase
    {
        private readonly ManualResetEvent _stop = new ManualResetEvent(false);
        private Thread _worker;

        public static void Main()
        {
            ServiceBase.Run(new SelriLixService());
        }

        public SelriLixService()
        {
            ServiceName = "SelriLix";
        }

        protected override void OnStart(string[] args)
        {
            string jobsPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Jobs.xml");
            _worker = new Thread(() => { do RunDueJobs(jobsPath); while (!_stop.WaitOne(60000)); });
            _worker.Start();
        }

        protected override void OnStop()
        {
            _stop.Set();
            _worker.Join();
        }

        public static void RunDueJobs(string jobsPath)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(jobsPath);
            }
            catch (Exception ex)
            {
                ServiceLogger.InsertErrorLog("<<SelriLix>>", ex.Message);
                return;
            }
            foreach (XmlNode node in xmlDoc.SelectNodes("/Jobs/Job"))
            {
                try
                {
                    JobInfo jobInfo = new JobInfo();
                    jobInfo.Name = node["Name"].InnerText;
                    jobInfo.ClassName = node["Class"].InnerText;
                    jobInfo.ConfigFilePath = node["ConfigFile"].InnerText;
                    jobInfo.DocPath = jobsPath;
                    jobInfo.StartTime = DateTime.ParseExact(node["Date"].InnerText + " " + node["Time"].InnerText, "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
                    jobInfo.Frequency = Convert.ToInt32(node["Frequency"].InnerText);
                    if (DateTime.Now < jobInfo.StartTime.AddMinutes(jobInfo.Frequency))
                        continue;
                    Job job = (Job)Activator.CreateInstance(Type.GetType(jobInfo.ClassName, true));
                    job.Execute(jobInfo);
                }
                catch (Exception ex)
                {
                    ServiceLogger.InsertErrorLog("<<SelriLix>>", ex.Message);
                }
            }
        }
    }
}
