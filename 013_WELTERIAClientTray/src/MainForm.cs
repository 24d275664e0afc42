using System.Windows.Forms;
using WELTERIA.Client;
using WELTERIA.Core.Logging;

namespace WELTERIA.ClientTray
{
    /// <summary>
    /// Main control window for the WELTERIA client.
    /// Shows status, connection details, and action buttons.
    /// </summary>
    public partial class MainForm : Form
    {
        public MainForm()
        {
            // Creates every control field, so it must run before any is touched.
            InitializeComponent();
        }
    }
}
