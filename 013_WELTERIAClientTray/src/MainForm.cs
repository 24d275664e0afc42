/*
 * Keeps this control window linked to the local service over a named pipe, reconnecting until the
 * form closes. OnLoad starts the connection loop with a token that OnFormClosed cancels. Status
 * messages are posted to the UI thread and shown, and the last status decides whether the
 * Connection button asks the service to connect or disconnect. The button sends through the
 * channel the loop stores while a session is live.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using WELTERIA.Client;
using WELTERIA.Client.IO.Pipes;
using WELTERIA.Client.Win32.IO.Pipes;
using WELTERIA.ClientService;
using WELTERIA.Core;
using WELTERIA.Core.Logging;

namespace WELTERIA.ClientTray
{
    /// <summary>
    /// Main control window for the WELTERIA client.
    /// Shows status, connection details, and action buttons.
    /// </summary>
    public partial class MainForm : Form
    {
        private const string ServicePipeName = "WELTERIAServicePipe";

        private readonly ILog _log = new Log();
        /// <summary>
        /// Cancelled once the form has closed; this ends the reconnect loop and is handed to each
        /// pipe client.
        /// </summary>
        private readonly CancellationTokenSource _closingSource = new CancellationTokenSource();
        /// <summary>
        /// Holds a channel only while a session is live; the click handler uses ?. so clicks
        /// between sessions send nothing.
        /// </summary>
        private IPipeChannel _serviceChannel;
        /// <summary>
        /// The last status received; the Connection button reads it to pick which request to send.
        /// </summary>
        private ServiceStatus _status;

        public MainForm()
        {
            InitializeComponent();
            uxConnection.Click += uxConnection_Click;
            uxClose.Click += (sender, e) => Close();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The async void loop is not awaited, so it runs on its own until the token is
            // cancelled.
            RunServiceConnectionAsync(_closingSource.Token);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _closingSource.Cancel();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Stays joined to the service's pipe while the form is open: the service sends its status
        /// on connect and on every change, and the sign-in links to open.
        /// </summary>
        private async void RunServiceConnectionAsync(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // A new client is built on each pass, and its handlers are registered before it
                // connects.
                var pipeClient = new PipeClient(_log, ServicePipeName, 5000, cancellationToken);
                // ShowStatus changes controls, so it is posted to the UI thread rather than run
                // where the message arrives.
                pipeClient.OnMessage<ServiceStatus>("ServiceStatus", status => OnUiThread(() => ShowStatus(status)));
                pipeClient.OnMessage<string>("StartProcess", OpenLink);
                try
                {
                    _serviceChannel = await pipeClient.GetConnectedHostChannelAsync().ConfigureAwait(false);
                    // Waits until the pipe session ends; a failed connect or a broken session
                    // lands in the catch.
                    await pipeClient.RunningTask.ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _log.Debug(ex.Message);
                }
                // Cleared so the button cannot send over a finished session.
                _serviceChannel = null;
                // After the form closes, the loop skips the status update and the retry pause.
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                OnUiThread(() =>
                {
                    uxStatus.Text = "Service not available";
                    uxDetail.Text = "The WELTERIA service can't be reached.";
                    uxConnection.Visible = false;
                });
                // Pause 3000 ms before retrying; the delay ignores the token, so a close during it
                // is seen only at the loop check.
                await Task.Delay(3000).ConfigureAwait(false);
            }
        }

        private void OnUiThread(Action action)
        {
            try
            {
                // BeginInvoke posts the action and returns without waiting for the UI thread.
                BeginInvoke(action);
            }
            catch (InvalidOperationException)
            {
                // The form has closed meanwhile: nothing left to show.
            }
        }

        private void ShowStatus(ServiceStatus status)
        {
            _status = status;
            uxStatus.Text = status.ToString();
            uxDetail.Text = status switch
            {
                ServiceStatus.SigningIn => "Signing in: complete the sign-in in the browser.",
                ServiceStatus.Connecting => "Connecting to the WELTERIA message hub...",
                ServiceStatus.Connected => "Connected to WELTERIA.",
                ServiceStatus.Reconnecting => "Connection lost, reconnecting...",
                ServiceStatus.Disconnecting => "Disconnecting...",
                ServiceStatus.DisconnectedPendingRetry => "Connection failed, retrying shortly.",
                _ => "Not connected to WELTERIA.",
            };
            // The button is hidden only while disconnecting and shown for every other status.
            uxConnection.Visible = status != ServiceStatus.Disconnecting;
        }

        /// <summary>
        /// Connects while the service is disconnected, disconnects otherwise.
        /// </summary>
        private void uxConnection_Click(object sender, EventArgs e)
        {
            // For example, DisconnectedPendingRetry sends ConnectWelteria, while Connected or
            // SigningIn sends DisconnectWelteria.
            var connect = _status == ServiceStatus.Disconnected || _status == ServiceStatus.DisconnectedPendingRetry;
            _serviceChannel?.SendMessageAsync(connect ? "ConnectWelteria" : "DisconnectWelteria", null);
        }

        private static void OpenLink(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Win32Exception)
            {
                // Mono can't shell-execute a URL; xdg-open is the opener it would have used.
                Process.Start("xdg-open", "\"" + url + "\"");
            }
        }
    }
}
