/*
 * Runs the client as a Windows service: start, stop, system shutdown and power notifications from
 * the service manager are each handed to the one ClientService instance created with this service
 * object.
 */
using System;
using System.ServiceProcess;

namespace WELTERIA.ClientService
{
    public class MainService : ServiceBase
    {
        private readonly ClientService _clientService = new ClientService();
        private System.ComponentModel.IContainer components = null;

        public MainService()
        {
            InitializeComponent();
            // Without these flags the service manager never calls OnPowerEvent or OnShutdown.
            CanHandlePowerEvent = true;
            CanShutdown = true;
        }

        protected override void OnStart(string[] args)
        {
            _clientService.Start(args);
        }

        protected override void OnStop()
        {
            try
            {
                // Asks the service manager for ten more seconds before the stop times out, so Stop
                // has time to finish.
                RequestAdditionalTime(10000);
            }
            catch (NotImplementedException)
            {
                // Mono's mono-service has no service manager to ask.
            }
            _clientService.Stop();
        }

        protected override void OnShutdown()
        {
            // A system shutdown does not go through OnStop, so the client has to be stopped here
            // as well.
            _clientService.Stop();
            base.OnShutdown();
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            // Only suspend and resume are handled; every other status just reaches the base
            // result.
            switch (powerStatus)
            {
                case PowerBroadcastStatus.Suspend:
                    _clientService.SuspendWelteriaConnection(TimeSpan.FromSeconds(10));
                    break;

                case PowerBroadcastStatus.ResumeSuspend:
                    _clientService.ResetWelteriaConnection();
                    break;
            }

            return base.OnPowerEvent(powerStatus);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ServiceName = "WELTERIA.ClientService";
        }
    }
}
