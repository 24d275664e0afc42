using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace BRIRITOR.Phoenix.Server
{
    public partial class ProjectInstaller
    {
        private IContainer components = null;

        private ServiceProcessInstaller SageBRIRITORPlusServer;
        private ServiceInstaller serviceInstaller1;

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
            SageBRIRITORPlusServer = new System.ServiceProcess.ServiceProcessInstaller();
            serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();

            SageBRIRITORPlusServer.Account = ServiceAccount.LocalSystem;
            SageBRIRITORPlusServer.Password = null;
            SageBRIRITORPlusServer.Username = null;

            serviceInstaller1.DisplayName = "SageBRIRITOR One Plus Server";
            serviceInstaller1.ServiceName = "SageBRIRITOR Server";
            serviceInstaller1.StartType = ServiceStartMode.Automatic;

            Installers.AddRange(new Installer[] { SageBRIRITORPlusServer, serviceInstaller1 });
        }
    }
}
