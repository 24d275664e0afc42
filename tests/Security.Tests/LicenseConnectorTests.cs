using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using BRIRITOR.Network.LicenseConnector;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Runs a test body in its own AppDomain whose .config gives the stand-in's addresses
    /// (LicenseBaseURL, FeedbackURL), as a program's own .config would; the body starts the stand-in
    /// (stubs/ConnectorServer) on a free port itself and hands back its findings.
    /// </summary>
    internal static class ConnectorDomain
    {
        public static int Port { get { return (int)AppDomain.CurrentDomain.GetData("port"); } }
        public static string[] Args { get { return (string[])AppDomain.CurrentDomain.GetData("args"); } }
        public static void Result(params object[] values) { AppDomain.CurrentDomain.SetData("result", values); }

        public static object[] Run(CrossAppDomainDelegate body, params string[] args)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string config = Path.GetTempFileName();
            File.WriteAllText(config, string.Format("<configuration><appSettings>" +
                "<add key=\"LicenseBaseURL\" value=\"http://127.0.0.1:{0}/licenseapi/\" />" +
                "<add key=\"FeedbackURL\" value=\"http://127.0.0.1:{0}/feedbackapi/product_feedback_submit.php\" />" +
                "</appSettings></configuration>", port));
            AppDomain domain = AppDomain.CreateDomain("connector", null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                domain.SetData("port", port);
                domain.SetData("args", args);
                domain.DoCallBack(body);
                return (object[])domain.GetData("result");
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }
    }

    public class LicenseConnectorTests
    {
        private static object Field(object form, string name)
        {
            return form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Fills in and sends the feedback form as a user would, closing each message box it shows;
        /// hands back whether the form closed, the send button's text and the posts the stand-in kept.
        /// </summary>
        private static void SendFeedback()
        {
            using (var server = new ConnectorServer.ConnectorServer(ConnectorDomain.Port))
            {
                var form = new ConnectedFeedbackForm("TestApp", "1.0", "TST", ConnectorDomain.Args[0], "scrMain");
                int step = 0, dialogs = 0;
                bool closedByTest = false;
                var timer = new Timer { Interval = 200 };
                timer.Tick += delegate
                {
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                    if (dialog != null)
                    {
                        dialog.Close();
                        dialogs++;
                    }
                    else if (step == 0)
                    {
                        ((TextBox)Field(form, "uxEmail")).Text = "ann@example.com";
                        ((TextBox)Field(form, "uxDescriptionText")).Text = "The report prints twice.";
                        form.GetType().GetMethod("uxFeedbackType_DropDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
                        ((ComboBox)Field(form, "uxFeedbackType")).SelectedIndex = 2;
                        form.BeginInvoke((Action)(() => ((Button)Field(form, "uxSendFeedback")).PerformClick()));
                        step = 1;
                    }
                    else if (dialogs >= 2 || step++ > 150)
                    {
                        // The answer was shown (confirmation and answer boxes closed) and the form is still open.
                        closedByTest = true;
                        form.Close();
                    }
                };
                timer.Start();
                Application.Run(form);
                timer.Dispose();
                Button send = (Button)Field(form, "uxSendFeedback");
                ConnectorDomain.Result(form.IsDisposed && !closedByTest, send.Enabled, send.Text,
                    server.Received.Select(p => p["result"] + " " + p["path"] + " " + p["sno"] + " " + p["email"] + " " + p["feedback_type"] + " " + p["description"]).ToArray());
            }
        }

        [Fact]
        public void FeedbackFormPostsItsFieldsAndClosesOnSuccess()
        {
            object[] result = ConnectorDomain.Run(SendFeedback, "SN0001");

            Assert.True((bool)result[0]);
            Assert.Equal(new[] { "1 /feedbackapi/product_feedback_submit.php SN0001 ann@example.com BugReport The report prints twice." }, (string[])result[3]);
        }

        [Fact]
        public void FeedbackFormStaysOpenForRetryOnErrorAnswer()
        {
            // Without a serial number the stand-in answers result -1.
            object[] result = ConnectorDomain.Run(SendFeedback, "");

            Assert.False((bool)result[0]);
            Assert.True((bool)result[1]);
            Assert.Equal("Send Feedback", result[2]);
            Assert.Equal(new[] { "-1 /feedbackapi/product_feedback_submit.php  ann@example.com BugReport The report prints twice." }, (string[])result[3]);
        }

        private class Page : IWizardPage
        {
            public int PageId { get; set; }
            public string PageName { get { return "Page " + PageId; } }
            public Control PageControl { get; } = new Label();
            public bool IsEndPage { get; set; }
            public int Next, Prev;
            public event PageStatusUpdate PageStatusUpdateEvent;
            public void OnActivated() { PageStatusUpdateEvent(true, true); }
            public int OnNextPage() { return Next; }
            public int OnPrevPage() { return Prev; }
        }

        [Fact]
        public void WizardPageManagerShowsThePagesNextAndBackLeadTo()
        {
            var first = new Page { PageId = 1, Next = 2 };
            var end = new Page { PageId = 2, Prev = 1, IsEndPage = true };
            var box = new GroupBox();
            var next = new Button();
            var back = new Button();
            using (var form = new Form())
            {
                form.Controls.AddRange(new Control[] { box, next, back });
                form.Show();
                var wizard = new WizardPageManager(box, next, back);
                wizard.AddPage(end);
                wizard.AddFirstPage(first);
                Application.DoEvents();
                Assert.Equal("Page 1", box.Text);
                Assert.Same(first.PageControl, box.Controls.Cast<Control>().Single());
                Assert.False(back.Enabled);

                next.PerformClick();
                Assert.Same(end.PageControl, box.Controls.Cast<Control>().Single());
                Assert.True(back.Enabled);
                Assert.Equal("&Finish", next.Text);
                Assert.Equal(DialogResult.OK, next.DialogResult);

                back.PerformClick();
                Assert.Same(first.PageControl, box.Controls.Cast<Control>().Single());
                Assert.False(back.Enabled);
                Assert.Equal("&Next", next.Text);
            }
        }

        [Fact]
        public void UserSettingsKeepTheWarningDatesInTheirFile()
        {
            // The file sits beside the process's main module (under Mono the mono binary).
            string file = Path.Combine(Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName), "LocalSettings.dat");
            string before = File.Exists(file) ? File.ReadAllText(file) : null;
            Type type = typeof(ConnectedFeedbackForm).Assembly.GetType("BRIRITOR.Network.LicenseConnector.UserSettings");
            try
            {
                File.Delete(file);
                dynamic settings = Activator.CreateInstance(type, true);
                Assert.Equal(DateTime.MinValue, (DateTime)type.GetProperty("RentalExpiryWarnTimestamp").GetValue(settings));
                type.GetProperty("RentalExpiryWarnTimestamp").SetValue(settings, new DateTime(2024, 3, 7, 15, 30, 0));
                type.GetProperty("SageCoverExpiryWarnLicenseCode").SetValue(settings, "ABCDE-12345");
                type.GetMethod("Write").Invoke(settings, null);

                object reread = Activator.CreateInstance(type, true);
                Assert.Equal(new DateTime(2024, 3, 7), (DateTime)type.GetProperty("RentalExpiryWarnTimestamp").GetValue(reread));
                Assert.Equal("ABCDE-12345", type.GetProperty("SageCoverExpiryWarnLicenseCode").GetValue(reread));
                Assert.Equal(DateTime.MinValue, (DateTime)type.GetProperty("SageCoverExpiryWarnTimestamp").GetValue(reread));
            }
            finally
            {
                if (before != null) File.WriteAllText(file, before); else File.Delete(file);
            }
        }
    }
}
