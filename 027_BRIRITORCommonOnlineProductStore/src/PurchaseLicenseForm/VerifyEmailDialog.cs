using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using BRIRITOR.Common.OnlineProductStore.Common;
using ServerResultBase = BRIRITOR.Network.LicenseConnector.ServerResultBase;

namespace BRIRITOR.Common.OnlineProductStore.PurchaseLicenseForm
{
    /// <summary>
    /// Asks the store to send a confirmation code to an e-mail address, then takes that code from
    /// the user; OK closes the dialog only once the store has accepted the code.
    /// </summary>
    public class VerifyEmailDialog : Form
    {
        private string _email;
        private Label uxMessage;
        private TextBox uxCode;
        private Button uxOk;
        private Button uxCancel;

        public VerifyEmailDialog(string email)
        {
            _email = email;

            uxMessage = new Label() { Location = new Point(12, 12), Size = new Size(300, 40), Text = string.Format("A confirmation code has been sent to {0}. Please enter it below.", email) };
            uxCode = new TextBox() { Location = new Point(12, 58), Size = new Size(300, 20), Name = "uxCode" };
            uxOk = new Button() { Location = new Point(156, 90), Text = "&OK" };
            uxCancel = new Button() { Location = new Point(237, 90), Text = "&Cancel", DialogResult = DialogResult.Cancel };
            uxOk.Click += new EventHandler(uxOk_Click);

            Text = "Verify Email";
            ClientSize = new Size(324, 125);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            AcceptButton = uxOk;
            CancelButton = uxCancel;
            Controls.AddRange(new Control[] { uxMessage, uxCode, uxOk, uxCancel });
        }

        /// <summary>
        /// Returns false, after telling the user, when the store could not send the e-mail.
        /// </summary>
        public bool RequestConfirmationEmail()
        {
            NameValueCollection param = WebUtil.CreatePostParam();
            param["email"] = _email;
            try
            {
                BusyProcessingDialog.Run(this, "Requesting confirmation e-mail...", "Verify Email",
                    new BusyProcessingDialog.ThreadFunction(PostToStore), "https://license.example/storeapi/request_email_verification.php", param);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        private void uxOk_Click(object sender, EventArgs e)
        {
            if (FormUtil.CheckEmptyControl(this, uxCode, "Confirmation Code"))
            {
                DialogResult = DialogResult.None;
                return;
            }

            NameValueCollection param = WebUtil.CreatePostParam();
            param["email"] = _email;
            param["code"] = uxCode.Text;
            try
            {
                BusyProcessingDialog.Run(this, "Verifying confirmation code...", "Verify Email",
                    new BusyProcessingDialog.ThreadFunction(PostToStore), "https://license.example/storeapi/verify_email.php", param);
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message);
                DialogResult = DialogResult.None;
            }
        }

        private static void PostToStore(object[] args)
        {
            new ServerResultBase(WebUtil.PostData((string)args[0], (NameValueCollection)args[1]));
        }
    }
}
