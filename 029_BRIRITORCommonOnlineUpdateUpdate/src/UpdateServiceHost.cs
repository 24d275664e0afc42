using System.ServiceProcess;

namespace BRIRITOR.Common.OnlineUpdate.UpdateService {
    /// <summary>
    /// The Windows service that hosts the update service (under Mono: mono-service).
    /// </summary>
    class UpdateServiceHost : ServiceBase {
        public UpdateServiceHost() {
            ServiceName = "MinoNexUpdateService";
        }

        protected override void OnStart(string[] args) {
            UpdateServiceControl.StartService(args);
        }

        protected override void OnStop() {
            UpdateServiceControl.StopService();
        }

        static void Main() {
            ServiceBase.Run(new UpdateServiceHost());
        }
    }
}
