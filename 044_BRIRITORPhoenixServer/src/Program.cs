/*
 * Runs the Windows service host with one Server instance and writes crashes to ErrorLog.txt beside
 * the executing assembly. The handler is subscribed before Server is constructed, so failures in
 * Server's constructor are also recorded.
 */
using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;

namespace BRIRITOR.Phoenix.Server
{
    static class Program
    {
        /// <summary>
        /// Point d'entrée principal de l'application.
        /// </summary>
        static void Main()
        {
            AppDomain.CurrentDomain.UnhandledException += EventAppDomainUnhandledException;

            ServiceBase[] ServicesToRun;

            ServicesToRun = new ServiceBase[] 
			{ 
				new Server() 
			};

            ServiceBase.Run(ServicesToRun);
        }

        private static void EventAppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The cast uses as, so a thrown object that is not an Exception becomes null and
            // nothing is written.
            LogException(e.ExceptionObject as Exception);
        }

        public static void LogException(Exception ex)
        {
            // To log the main exception and its inner exceptions
            if (ex != null)
            {
                string exceptionMsg = ex.Message + Environment.NewLine + ex.StackTrace;

                // Follows the inner-exception chain to its end: an exception with one inner
                // exception gives outer message, outer stack, inner message and inner stack, each
                // separated by a newline.
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    exceptionMsg += Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace;
                }
                string strLogFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ErrorLog.txt");

                File.AppendAllText(strLogFile, exceptionMsg);
            }  
        }
    }
}
