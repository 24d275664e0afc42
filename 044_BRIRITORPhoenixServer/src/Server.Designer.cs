namespace BRIRITOR.Phoenix.Server
{
    using System.ComponentModel;

    public partial class Server
    {
        private IContainer components = null;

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
            components = new Container();
            ServiceName = "Service1";
        }
    }
}
