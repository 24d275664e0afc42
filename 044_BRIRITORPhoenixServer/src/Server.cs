/*
 * Hosts the licence service as a Windows service. The constructor configures the default Logger
 * from appSettings, reads host and ports through RegistryUtil, enables the TCP channel, and
 * creates a worker thread without starting it. OnStart starts that thread, which registers
 * LicenseService, pre-initialises it and opens the host. OnStop waits for the thread, closes the
 * host and then disposes the logger.
 */
namespace BRIRITOR.Phoenix.Server
{
    using System;
    using System.Configuration;
    using System.ServiceProcess;
    using System.Threading;

    using BRIRITOR.Common.LicenseUtils;
    using BRIRITOR.Common.RemotingLayer;
    using BRIRITOR.Phoenix.Services;

    public partial class Server : ServiceBase
    {
        /// <summary>
        /// Read in the constructor; _servicePort is the port given to EnableTcpChannel and the port
        /// placed in StartThread's URL.
        /// </summary>
        private int _servicePort;
        private int _channelPort;
        private string _ip;
        /// <summary>
        /// The name LicenseService is registered under with ServiceHost, and the last segment of
        /// the URL.
        /// </summary>
        private string _serviceName = "SageBRIRITOR_Server";
        private Thread _thread = null;
        /// <summary>
        /// Stays null when LogFilepath is unset, and OnStop then skips disposal.
        /// </summary>
        private Logger _logger = null;

        public Server()
        {
            InitializeComponent();

            try
            {
                // Récupération des paramètres de Logger dans le fichier de config
                var logfilepath = ConfigurationManager.AppSettings["LogFilepath"];
                if (!string.IsNullOrEmpty(logfilepath))
                {
                    // The default of 102400 characters is kept when LogFileMaxChar is absent.
                    int logfilemaxchar = 102400;

                    Logger.LogType logtype = 0;
                    var confligtype = ConfigurationManager.AppSettings["LogType"];
                    if (!string.IsNullOrEmpty(confligtype))
                    {
                        // Entries may be joined by comma, plus or pipe and are matched ignoring
                        // case. "info + error" becomes Info|Error, and an unknown entry such as
                        // "Debug" is ignored.
                        string[] arrtypelog = confligtype.Split(new char[] { ',', '+', '|' });
                        foreach (var typelog in arrtypelog)
                        {
                            if (typelog.Trim().Equals("Info", StringComparison.CurrentCultureIgnoreCase))
                            {
                                logtype |= Logger.LogType.Info;
                            }
                            else if (typelog.Trim().Equals("Warning", StringComparison.CurrentCultureIgnoreCase))
                            {
                                logtype |= Logger.LogType.Warning;
                            }
                            else if (typelog.Trim().Equals("Error", StringComparison.CurrentCultureIgnoreCase))
                            {
                                logtype |= Logger.LogType.Error;
                            }
                        }
                    }

                    var conflogfilemaxchar = ConfigurationManager.AppSettings["LogFileMaxChar"];
                    if (!string.IsNullOrEmpty(conflogfilemaxchar))
                    {
                        // On failure TryParse writes 0 to its out value, so the default is
                        // restored; "abc" would otherwise leave a limit of 0.
                        if (!Int32.TryParse(conflogfilemaxchar, out logfilemaxchar))
                        {
                            logfilemaxchar = 102400;
                        }
                    }

                    if (logtype == Logger.LogType.None)
                    {
                        logtype = Logger.LogType.Error;
                    }

                    // Instanciation du logger
                    Logger.SetDefaultLogger
                    (
                        _logger = Logger.CreateLogger
                        (
                            logtype,
                            logfilepath,
                            logfilemaxchar,
                            System.Text.Encoding.UTF8
                        )
                    );
                }
            }
            catch
            {
            }

            // Any exception during logger setup is discarded above and construction continues.
            // This handler sends only the top-level message of an unhandled exception to the
            // Logger, in addition to Program's ErrorLog.txt entry.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            Logger.LogInfo("LicenseService", "Creating service thread...");
            // Created here but started only in OnStart, so StartThread's registration and opening
            // run on their own thread.
            _thread = new Thread(StartThread);
            Logger.LogInfo("LicenseService", "Service thread created");

            // Récupération des informations de connexion du serveur
            Logger.LogInfo("LicenseService", "Retrieving server settings...");
            _ip = RegistryUtil.GetParameterValue(RegistryUtil.PARAMETER_COMMON.SERVER_HOST);

            // Si on se bind sur localhost ou 127.0.0.1, on passe sur 0.0.0.0
            if (_ip.Equals("localhost", StringComparison.InvariantCultureIgnoreCase) ||
                _ip.Equals("127.0.0.1", StringComparison.InvariantCultureIgnoreCase))
            {
                _ip = "0.0.0.0";
            }

            // Convert.ToInt32 throws FormatException for a non-numeric value, and that exception
            // leaves the constructor.
            _servicePort = Convert.ToInt32(RegistryUtil.GetParameterValue(RegistryUtil.PARAMETER_COMMON.SERVICE_PORT));
            _channelPort = Convert.ToInt32(RegistryUtil.GetParameterValue(RegistryUtil.PARAMETER_COMMON.CHANNEL_PORT));

            Logger.LogInfo("LicenseService", "Server settings retrieved");

            // Déclaration du canal
            Logger.LogInfo("LicenseService", "Registring channel...");
            ServiceHost.EnableTcpChannel(_servicePort);
            Logger.LogInfo("LicenseService", "Channel registered");
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;
            if (ex != null)
                Logger.LogError("LicenseService", ex.Message);
        }

        protected override void OnStart(string[] args)
        {
            Logger.LogInfo("LicenseService", "Starting service...");
            _thread.Start();
        }

        protected override void OnStop()
        {
            Logger.LogInfo("LicenseService", "Stopping service...");

            // Waits for StartThread to finish so the host is not closed while it is still being
            // opened. The stop message is logged before the logger is disposed.
            _thread.Join();

            // Fermeture du canal
            ServiceHost.Close();

            Logger.LogInfo("LicenseService", "Service stopped");

            // Writes what is still queued and ends the log thread.
            if (_logger != null) _logger.Dispose();
        }

        private void StartThread()
        {
            // Fermeture du canal
            ServiceHost.Close();

            var url = string.Format("tcp://{0}:{1}/{2}", _ip, _servicePort, _serviceName);

            // Enregistrement du remotetype a ecouter
            Logger.LogInfo("LicenseService", "    -> Register remote type");
            // Registration and PreInitService both come before Open, so the port starts listening
            // only after the type is registered and the service is initialised.
            ServiceHost.RegisterRemoteType(typeof(LicenseService), _serviceName);

            // Initialisation du service (recharger les licences)
            Logger.LogInfo("LicenseService", "    -> Init service");
            LicenseService.PreInitService();

            // Demarrage du point d'ecoute
            Logger.LogInfo("LicenseService", "    -> Open port for listening");
            ServiceHost.Open();

            Logger.LogInfo("LicenseService", "Service started");
        }
    }
}
