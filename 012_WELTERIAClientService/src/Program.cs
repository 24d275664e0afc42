/*
 * Chooses how to host the client. Run interactively, it starts ClientService directly and waits on
 * console input; otherwise it hands a MainService to the service manager. A process environment
 * variable records which mode was chosen.
 */
using System;
using System.ServiceProcess;

namespace WELTERIA.ClientService
{
    static class Program
    {
        /// <summary> 
        ///  The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            if (Environment.UserInteractive)
            {
                try
                {
                    Environment.SetEnvironmentVariable("WELTERIA.ClientService.RunInConsole", "True", EnvironmentVariableTarget.Process);

                    var service = new ClientService();
                    service.Start(args);

                    var command = Console.ReadLine();

                    // Loops until the line "exit" is typed in any case, or until ReadLine returns
                    // null at end of input, so a closed console also leads to Stop.
                    while (command != null && !string.Equals(command, "exit", StringComparison.OrdinalIgnoreCase))
                    {
                        command = Console.ReadLine();
                    }

                    service.Stop();
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
            else
            {
                Environment.SetEnvironmentVariable("WELTERIA.ClientService.RunInConsole", "False", EnvironmentVariableTarget.Process);

                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[]
                {
                    new MainService()
                };
                ServiceBase.Run(ServicesToRun);
            }


        }
    }
}
