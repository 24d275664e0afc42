using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace ClassicOnlineUpdater
{
    /// <summary>
    /// Lists the running processes that lock files the update replaces. [Retry] (after closing
    /// them) lets the updater check again; [Cancel] cancels the update.
    /// </summary>
    internal class BlockingProcessLister : Form
    {
        public BlockingProcessLister(List<string> affectedFilepathList, IEnumerable<Process> initialAffectedProcesses)
        {
            Label uxMessage = new Label();
            uxMessage.Text = "Please close the following programs, which use files being updated, then press [Retry].";
            uxMessage.SetBounds(12, 9, 360, 30);

            ListBox uxProcessList = new ListBox();
            uxProcessList.SetBounds(12, 42, 360, 95);
            foreach (Process process in initialAffectedProcesses)
            {
                try
                {
                    uxProcessList.Items.Add(string.Format("{0} (PID {1})", process.ProcessName, process.Id));
                }
                catch
                { }
            }

            Button uxRetry = new Button();
            uxRetry.Text = "Retry";
            uxRetry.DialogResult = DialogResult.Retry;
            uxRetry.SetBounds(216, 147, 75, 23);

            Button uxCancel = new Button();
            uxCancel.Text = "Cancel";
            uxCancel.DialogResult = DialogResult.Cancel;
            uxCancel.SetBounds(297, 147, 75, 23);

            this.Controls.AddRange(new Control[] { uxMessage, uxProcessList, uxRetry, uxCancel });
            this.AcceptButton = uxRetry;
            this.CancelButton = uxCancel;
            this.ClientSize = new Size(384, 182);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Programs Using Update Files";
        }
    }
}
