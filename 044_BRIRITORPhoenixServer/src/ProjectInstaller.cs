/*
 * Picked up through RunInstaller(true); the constructor builds the process and service installers
 * that register this service.
 */
using System.ComponentModel;
using System.Configuration.Install;

namespace BRIRITOR.Phoenix.Server
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
