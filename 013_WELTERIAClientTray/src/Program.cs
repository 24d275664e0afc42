using System;
using System.Windows.Forms;

namespace WELTERIA.ClientTray
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
