/*
 * Collects a reply email, a feedback type and a description from the user, optionally with a JPEG
 * image of the program's main window, and posts them to a feedback address on a worker thread. The
 * constructor builds the controls, puts a placeholder item in the type list and tries the window
 * capture. The text and selection handlers keep two flags that, together with the selected type,
 * decide whether the send button is enabled. Clicking send disables input, packs every field into
 * one name/value collection and starts the thread. The thread posts, waits out a minimum animation
 * time, then marshals back to the UI thread either to report success and close or to show the
 * error and re-enable input.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace BRIRITOR.Network.LicenseConnector
{
    public class ConnectedFeedbackForm : Form
    {
        #region Constants
        // The appSetting FeedbackURL of the program's .config, when given, replaces the address.
        private static readonly String URL_SEND_USER_FEEDBACK = System.Configuration.ConfigurationManager.AppSettings["FeedbackURL"] ?? "https://license.example/feedbackapi/product_feedback_submit.php";
        #endregion

        #region Inner classes
        /// <summary>
        /// Carries the post fields to the worker thread; the feedback type is stored in the same
        /// collection under "feedback_type", so it is posted with the rest and is also read back by
        /// the thread to choose the success message.
        /// </summary>
        private class SendFeedbackThreadParam
        {
            public NameValueCollection PostParam { get { return _postParam; } }
            public String FeedbackType
            {
                get { return _postParam["feedback_type"]; }
                set { _postParam["feedback_type"] = value; }
            }

            private NameValueCollection _postParam = new NameValueCollection();
        }

        /// <summary>
        /// Combo box item: the list shows ToString, the display name, while Value is the code that
        /// is posted. The placeholder item has a null Value, which RefreshSendFeedbackButton treats
        /// as no selection.
        /// </summary>
        private class FeedbackTypeListItem
        {
            public String Value { get { return _value; } }
            public FeedbackTypeListItem(String displayName, String value)
            {
                _displayName = displayName;
                _value = value;
            }

            public override String ToString()
            {
                return _displayName;
            }

            private String _displayName;
            private String _value;
        }
        #endregion

        #region Fields
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label uxEmailLabel;
        private System.Windows.Forms.Label uxFeedbackTypeLabel;
        private System.Windows.Forms.TextBox uxEmail;
        private System.Windows.Forms.ComboBox uxFeedbackType;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Label uxDescriptionLabel;
        private System.Windows.Forms.TextBox uxDescriptionText;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.CheckBox uxIncludeScreenImage;
        private System.Windows.Forms.LinkLabel uxViewImage;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private System.Windows.Forms.Button uxSendFeedback;
        private System.Windows.Forms.ProgressBar uxProgressBar;
        private System.Windows.Forms.Label uxCharsLeft;

        private String STR_BTN_TEXT_SEND_FEEDBACK = "Send Feedback";
        private String STR_BTN_TEXT_SENDING = "Sending…";
        private String STR_CHARACTERS_LEFT = "Characters left: {0}";
        private String STR_FEEDBACK_SENT_SUCCESS = "Feedback sent successfully.";
        private String STR_SEND_CONFIRMATION_MSG = "Are you sure to send feedback now?";
        private String STR_FEEDBACK_TYPE_ENQUIRY = "Enquiry";
        private String STR_FEEDBACK_TYPE_SUGGESTION = "Suggestion";
        private String STR_FEEDBACK_TYPE_BUG_REPORT = "Bug Report";
        private String STR_FEEDBACK_TYPE_OTHERS = "Others";
        private String STR_FEEDBACK_TYPE_NULL_TEXT = "Please select one…";
        private String STR_SEND_BUG_REPORT_MSG = "Thank you for reporting a bug to us. We will attend to look at the reported bug and get back to you later through the provided email address.";

        /// <summary>
        /// Codes posted as "feedback_type"; the bug report code "BugReport" differs from its
        /// display text "Bug Report", and SendFeedbackThread compares against this code, not the
        /// display text.
        /// </summary>
        private String FEEDBACK_TYPE_ENQUIRY = "Enquiry";
        private String FEEDBACK_TYPE_SUGGESTION = "Suggestion";
        private String FEEDBACK_TYPE_BUG_REPORT = "BugReport";
        private String FEEDBACK_TYPE_OTHERS = "Others";

        /// <summary>
        /// Set at the end of the constructor and read only when send is clicked.
        /// </summary>
        private String _applicationId;
        private String _applicationVersion;
        private String _productCode;
        private String _productSno;
        private String _screenId;

        /// <summary>
        /// Null when the window capture failed; the image checkbox and link are then disabled.
        /// </summary>
        private System.Drawing.Image _screenCapture;
        /// <summary>
        /// Both flags start false and are only set by the text handlers, so the button stays
        /// disabled until both fields have been edited into valid values.
        /// </summary>
        private Boolean _descriptionFilled;
        private Boolean _emailValidated;
        #endregion

        #region Methods
        protected override void Dispose(Boolean disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Description MaxLength is 5000, the same figure the characters-left counter subtracts
        /// from; the progress bar starts hidden in marquee style and the include-image box starts
        /// checked.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.uxEmailLabel = new System.Windows.Forms.Label();
            this.uxFeedbackTypeLabel = new System.Windows.Forms.Label();
            this.uxEmail = new System.Windows.Forms.TextBox();
            this.uxFeedbackType = new System.Windows.Forms.ComboBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.uxDescriptionLabel = new System.Windows.Forms.Label();
            this.uxDescriptionText = new System.Windows.Forms.TextBox();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.uxIncludeScreenImage = new System.Windows.Forms.CheckBox();
            this.uxViewImage = new System.Windows.Forms.LinkLabel();
            this.uxCharsLeft = new System.Windows.Forms.Label();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.uxSendFeedback = new System.Windows.Forms.Button();
            this.uxProgressBar = new System.Windows.Forms.ProgressBar();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 5;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.uxEmailLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.uxFeedbackTypeLabel, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.uxEmail, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.uxFeedbackType, 4, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(460, 27);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // uxEmailLabel
            // 
            this.uxEmailLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.uxEmailLabel.AutoSize = true;
            this.uxEmailLabel.Location = new System.Drawing.Point(3, 7);
            this.uxEmailLabel.Name = "uxEmailLabel";
            this.uxEmailLabel.Size = new System.Drawing.Size(57, 13);
            this.uxEmailLabel.TabIndex = 0;
            this.uxEmailLabel.Text = "Your Email";
            // 
            // uxFeedbackTypeLabel
            // 
            this.uxFeedbackTypeLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.uxFeedbackTypeLabel.AutoSize = true;
            this.uxFeedbackTypeLabel.Location = new System.Drawing.Point(253, 7);
            this.uxFeedbackTypeLabel.Name = "uxFeedbackTypeLabel";
            this.uxFeedbackTypeLabel.Size = new System.Drawing.Size(78, 13);
            this.uxFeedbackTypeLabel.TabIndex = 2;
            this.uxFeedbackTypeLabel.Text = "Feedback type";
            // 
            // uxEmail
            // 
            this.uxEmail.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.uxEmail.Location = new System.Drawing.Point(66, 3);
            this.uxEmail.Name = "uxEmail";
            this.uxEmail.Size = new System.Drawing.Size(161, 20);
            this.uxEmail.TabIndex = 1;
            this.uxEmail.TextChanged += new System.EventHandler(this.uxEmail_TextChanged);
            // 
            // uxFeedbackType
            // 
            this.uxFeedbackType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.uxFeedbackType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.uxFeedbackType.FormattingEnabled = true;
            this.uxFeedbackType.Location = new System.Drawing.Point(337, 3);
            this.uxFeedbackType.Name = "uxFeedbackType";
            this.uxFeedbackType.Size = new System.Drawing.Size(120, 21);
            this.uxFeedbackType.TabIndex = 3;
            this.uxFeedbackType.SelectedIndexChanged += new System.EventHandler(this.uxFeedbackType_SelectedIndexChanged);
            this.uxFeedbackType.DropDownClosed += new System.EventHandler(this.uxFeedbackType_DropDownClosed);
            this.uxFeedbackType.DropDown += new System.EventHandler(this.uxFeedbackType_DropDown);
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel2.ColumnCount = 1;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel1, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.uxDescriptionLabel, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.uxDescriptionText, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel3, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel4, 0, 4);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(12, 12);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 5;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.Size = new System.Drawing.Size(460, 337);
            this.tableLayoutPanel2.TabIndex = 1;
            // 
            // uxDescriptionLabel
            // 
            this.uxDescriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.uxDescriptionLabel.AutoSize = true;
            this.uxDescriptionLabel.Location = new System.Drawing.Point(3, 37);
            this.uxDescriptionLabel.Margin = new System.Windows.Forms.Padding(3, 10, 3, 0);
            this.uxDescriptionLabel.Name = "uxDescriptionLabel";
            this.uxDescriptionLabel.Size = new System.Drawing.Size(109, 13);
            this.uxDescriptionLabel.TabIndex = 1;
            this.uxDescriptionLabel.Text = "Feedback description";
            // 
            // uxDescriptionText
            // 
            this.uxDescriptionText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uxDescriptionText.Location = new System.Drawing.Point(3, 53);
            this.uxDescriptionText.MaxLength = 5000;
            this.uxDescriptionText.Multiline = true;
            this.uxDescriptionText.Name = "uxDescriptionText";
            this.uxDescriptionText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.uxDescriptionText.Size = new System.Drawing.Size(454, 216);
            this.uxDescriptionText.TabIndex = 2;
            this.uxDescriptionText.TextChanged += new System.EventHandler(this.uxDescriptionText_TextChanged);
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.AutoSize = true;
            this.tableLayoutPanel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel3.ColumnCount = 3;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel3.Controls.Add(this.uxIncludeScreenImage, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.uxViewImage, 1, 0);
            this.tableLayoutPanel3.Controls.Add(this.uxCharsLeft, 2, 0);
            this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel3.Location = new System.Drawing.Point(0, 272);
            this.tableLayoutPanel3.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 1;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.Size = new System.Drawing.Size(460, 23);
            this.tableLayoutPanel3.TabIndex = 3;
            // 
            // uxIncludeScreenImage
            // 
            this.uxIncludeScreenImage.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.uxIncludeScreenImage.AutoSize = true;
            this.uxIncludeScreenImage.Checked = true;
            this.uxIncludeScreenImage.CheckState = System.Windows.Forms.CheckState.Checked;
            this.uxIncludeScreenImage.Location = new System.Drawing.Point(3, 3);
            this.uxIncludeScreenImage.Name = "uxIncludeScreenImage";
            this.uxIncludeScreenImage.Size = new System.Drawing.Size(237, 17);
            this.uxIncludeScreenImage.TabIndex = 0;
            this.uxIncludeScreenImage.Text = "Include image of current screen in feedback.";
            this.uxIncludeScreenImage.UseVisualStyleBackColor = true;
            // 
            // uxViewImage
            // 
            this.uxViewImage.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.uxViewImage.AutoSize = true;
            this.uxViewImage.Location = new System.Drawing.Point(246, 5);
            this.uxViewImage.Name = "uxViewImage";
            this.uxViewImage.Size = new System.Drawing.Size(62, 13);
            this.uxViewImage.TabIndex = 1;
            this.uxViewImage.TabStop = true;
            this.uxViewImage.Text = "View Image";
            this.uxViewImage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.uxViewImage.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.uxViewImage_LinkClicked);
            // 
            // uxCharsLeft
            // 
            this.uxCharsLeft.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.uxCharsLeft.AutoSize = true;
            this.uxCharsLeft.Location = new System.Drawing.Point(407, 5);
            this.uxCharsLeft.MinimumSize = new System.Drawing.Size(50, 0);
            this.uxCharsLeft.Name = "uxCharsLeft";
            this.uxCharsLeft.Size = new System.Drawing.Size(50, 13);
            this.uxCharsLeft.TabIndex = 2;
            this.uxCharsLeft.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tableLayoutPanel4
            // 
            this.tableLayoutPanel4.AutoSize = true;
            this.tableLayoutPanel4.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel4.ColumnCount = 2;
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel4.Controls.Add(this.uxSendFeedback, 1, 0);
            this.tableLayoutPanel4.Controls.Add(this.uxProgressBar, 0, 0);
            this.tableLayoutPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel4.Location = new System.Drawing.Point(0, 295);
            this.tableLayoutPanel4.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.RowCount = 1;
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel4.Size = new System.Drawing.Size(460, 42);
            this.tableLayoutPanel4.TabIndex = 4;
            // 
            // uxSendFeedback
            // 
            this.uxSendFeedback.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.uxSendFeedback.Location = new System.Drawing.Point(357, 3);
            this.uxSendFeedback.Name = "uxSendFeedback";
            this.uxSendFeedback.Size = new System.Drawing.Size(100, 36);
            this.uxSendFeedback.TabIndex = 1;
            this.uxSendFeedback.Text = "Send Feedback";
            this.uxSendFeedback.UseVisualStyleBackColor = true;
            this.uxSendFeedback.Click += new System.EventHandler(this.uxSendFeedback_Click);
            // 
            // uxProgressBar
            // 
            this.uxProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.uxProgressBar.Location = new System.Drawing.Point(3, 13);
            this.uxProgressBar.Name = "uxProgressBar";
            this.uxProgressBar.Size = new System.Drawing.Size(348, 15);
            this.uxProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.uxProgressBar.TabIndex = 0;
            this.uxProgressBar.Visible = false;
            // 
            // ConnectedFeedbackForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 361);
            this.Controls.Add(this.tableLayoutPanel2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(450, 400);
            this.Name = "ConnectedFeedbackForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Feedback";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.tableLayoutPanel4.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #region Event handlers
        /// <summary>
        /// Revalidated on every keystroke, so the button follows the current text.
        /// </summary>
        private void uxEmail_TextChanged(Object sender, EventArgs e)
        {
            _emailValidated = ValidateEmailField();
            RefreshSendFeedbackButton();
        }

        private void uxFeedbackType_SelectedIndexChanged(Object sender, EventArgs e)
        {
            RefreshSendFeedbackButton();
        }

        /// <summary>
        /// Each time the list opens it is refilled with the four real types; clearing the items
        /// drops the placeholder and any earlier choice, so the user must pick again.
        /// </summary>
        private void uxFeedbackType_DropDown(Object sender, EventArgs e)
        {
		    uxFeedbackType.Items.Clear();
		    uxFeedbackType.Items.Add(new FeedbackTypeListItem(STR_FEEDBACK_TYPE_ENQUIRY, FEEDBACK_TYPE_ENQUIRY));
		    uxFeedbackType.Items.Add(new FeedbackTypeListItem(STR_FEEDBACK_TYPE_SUGGESTION, FEEDBACK_TYPE_SUGGESTION));
		    uxFeedbackType.Items.Add(new FeedbackTypeListItem(STR_FEEDBACK_TYPE_BUG_REPORT, FEEDBACK_TYPE_BUG_REPORT));
		    uxFeedbackType.Items.Add(new FeedbackTypeListItem(STR_FEEDBACK_TYPE_OTHERS, FEEDBACK_TYPE_OTHERS));
        }

        /// <summary>
        /// If the list closed without a pick, the placeholder is put back so the box is not left
        /// blank.
        /// </summary>
        private void uxFeedbackType_DropDownClosed(Object sender, EventArgs e)
        {
            ResetFeedbackType();
        }

        /// <summary>
        /// Example: 120 typed characters show "Characters left: 4880".
        /// </summary>
        private void uxDescriptionText_TextChanged(Object sender, EventArgs e)
        {
            uxCharsLeft.Text = String.Format(STR_CHARACTERS_LEFT, 5000 - uxDescriptionText.Text.Length);
            _descriptionFilled = (uxDescriptionText.Text.Length > 0);
            RefreshSendFeedbackButton();
        }

        /// <summary>
        /// Shows the capture in a modal viewer; does nothing when no capture exists.
        /// </summary>
        private void uxViewImage_LinkClicked(Object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (_screenCapture != null)
            {
                ImageViewer viewer = new ImageViewer(_screenCapture);
                viewer.ShowDialog();
            }
        }

        /// <summary>
        /// Answering No leaves the form unchanged.
        /// </summary>
        private void uxSendFeedback_Click(Object sender, EventArgs e)
        {
            if (MessageBox.Show(this, STR_SEND_CONFIRMATION_MSG, null, MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
            {
                return;
            }

            // Input is disabled so the fields cannot change while the worker thread runs;
            // HandleThreadException re-enables them.
            uxProgressBar.Visible = true;
            uxSendFeedback.Text = STR_BTN_TEXT_SENDING;
            uxSendFeedback.Enabled = false;
            uxEmailLabel.Enabled = false;
            uxEmail.Enabled = false;
            uxFeedbackTypeLabel.Enabled = false;
            uxFeedbackType.Enabled = false;
            uxDescriptionLabel.Enabled = false;
            uxDescriptionText.Enabled = false;
            uxIncludeScreenImage.Enabled = false;
            uxViewImage.Enabled = false;

            SendFeedbackThreadParam arg = new SendFeedbackThreadParam();
            // The cast is safe only because the button is enabled solely when a real type item is
            // selected.
            arg.FeedbackType = ((FeedbackTypeListItem)uxFeedbackType.SelectedItem).Value;
            arg.PostParam["app_id"] = _applicationId;
            arg.PostParam["product_version"] = _applicationVersion;
            arg.PostParam["product_code"] = _productCode;
            arg.PostParam["sno"] = _productSno;
            arg.PostParam["email"] = uxEmail.Text;
            arg.PostParam["description"] = uxDescriptionText.Text;
            arg.PostParam["screen_id"] = _screenId;
            // The image is attached only when the box is checked and a capture exists; it is
            // encoded as JPEG and sent as base64 text under "screen_shot".
            if (uxIncludeScreenImage.Checked && _screenCapture != null)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    _screenCapture.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                    ms.Flush();

                    arg.PostParam["screen_shot"] = Convert.ToBase64String(ms.ToArray());
                }
            }

            // Begin the thread
            Thread sendFeedbackThread = new Thread(SendFeedbackThread);
            // The thread is not joined; it reports back only through the two handler methods
            // below.
            sendFeedbackThread.Start(arg);
        }
        #endregion

        #region Thread members
        private delegate void HandleThreadSuccessDelegate(String message);
        private delegate void HandleThreadExceptionDelegate(Exception ex);

        /// <summary>
        /// Called from the worker thread; Invoke re-runs it on the UI thread and blocks the worker
        /// until the message box is dismissed and the form closes.
        /// </summary>
        private void HandleThreadSuccess(String message)
        {
            if (InvokeRequired)
            {
                Invoke(new HandleThreadSuccessDelegate(HandleThreadSuccess), message);
            }
            else
            {
                uxProgressBar.Style = ProgressBarStyle.Continuous;
                uxProgressBar.Value = uxProgressBar.Maximum;
                MessageBox.Show(message);
                Close();
            }
        }

        /// <summary>
        /// Restores the pre-send state; the image controls are re-enabled only when a capture
        /// exists, matching what the constructor set up.
        /// </summary>
        private void HandleThreadException(Exception ex)
        {
            if (InvokeRequired)
            {
                Invoke(new HandleThreadExceptionDelegate(HandleThreadException), ex);
            }
            else
            {
                MessageBox.Show(this, String.Format("Error sending feedback.\n{0}", ex.Message));
                uxProgressBar.Visible = false;
                uxSendFeedback.Text = STR_BTN_TEXT_SEND_FEEDBACK;
                uxSendFeedback.Enabled = true;
                uxEmailLabel.Enabled = true;
                uxEmail.Enabled = true;
                uxFeedbackTypeLabel.Enabled = true;
                uxFeedbackType.Enabled = true;
                uxDescriptionLabel.Enabled = true;
                uxDescriptionText.Enabled = true;
                if (_screenCapture != null)
                {
                    uxIncludeScreenImage.Enabled = true;
                    uxViewImage.Enabled = true;
                }
            }
        }

        /// <summary>
        /// The post runs first and any time left of the 1.5 seconds is waited afterwards, so a fast
        /// reply still shows the marquee briefly.
        /// </summary>
        private void SendFeedbackThread(Object arg)
        {
            try
            {
                // Allow animation to run at least 1.5 secs
                // Save time limit
                DateTime timeLimit = DateTime.Now.AddMilliseconds(1500);

                // Perform feedback sending
                SendFeedbackThreadParam feedbackParam = (SendFeedbackThreadParam)arg;
                // Any exception from the post or from building the result goes to the catch below,
                // which takes the error path.
                ServerResultBase result = new ServerResultBase(
                    WebUtil.PostData(URL_SEND_USER_FEEDBACK, feedbackParam.PostParam)
                );

                // Wait until time limit passed
                TimeSpan diff = timeLimit - DateTime.Now;
                // Example: if the post took 400 ms, about 1100 ms remain and one sleep covers it;
                // if it took over 1.5 s, the loop is skipped. The loop repeats if the sleep
                // returns early.
                while (diff.TotalMilliseconds > 0)
                {
                    Thread.Sleep(Convert.ToInt32(diff.TotalMilliseconds));
                    diff = timeLimit - DateTime.Now;
                }

                // Construct result message
                System.Text.StringBuilder resultMessage = new System.Text.StringBuilder();

                // Append default success message
                resultMessage.Append(STR_FEEDBACK_SENT_SUCCESS);

                // If sent bug report, append additional success message
                if (feedbackParam.FeedbackType == FEEDBACK_TYPE_BUG_REPORT)
                {
                    // Puts the bug report note on its own line under the general success text.
                    resultMessage.AppendLine();
                    resultMessage.Append(STR_SEND_BUG_REPORT_MSG);
                }

                HandleThreadSuccess(resultMessage.ToString());
            }
            catch (Exception ex)
            {
                // Runs on the worker thread; HandleThreadException marshals to the UI thread
                // itself.
                HandleThreadException(ex);
            }
        }
        #endregion

        #region Utility methods
        /// <summary>
        /// Enable/Disable send feedback button depending if all criteria is met
        /// </summary>
        private void RefreshSendFeedbackButton()
        {
            // All four must hold: description not empty, email passing ValidateEmailField, and a
            // selected type whose Value is not null, which excludes the placeholder.
            uxSendFeedback.Enabled =
                _descriptionFilled &&
		        _emailValidated &&
                uxFeedbackType.SelectedItem != null &&
                ((FeedbackTypeListItem)uxFeedbackType.SelectedItem).Value != null;
        }

        /// <summary>
        /// Ensure at least a dummy 'Please select one...' appear in feedback type combo box
        /// </summary>
        private void ResetFeedbackType()
        {
            // Only acts when nothing is selected, so a real choice made in the drop-down survives
            // closing it.
            if (uxFeedbackType.SelectedItem == null)
            {
                uxFeedbackType.Items.Clear();
                uxFeedbackType.Items.Add(new FeedbackTypeListItem(STR_FEEDBACK_TYPE_NULL_TEXT, null));
                uxFeedbackType.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Validate if email written in email field is valid
        /// </summary>
        private Boolean ValidateEmailField()
        {
            // check invalid "@" count
            String[] splitEmailField = uxEmail.Text.Split(new Char[] { '@' });
            // Example: "a@b@c" splits into 3 parts and fails; text with no "@" gives 1 part and
            // fails.
            if (splitEmailField.Length != 2)
            {
                return false;
            }

            // check both parts of email exist
            if (String.IsNullOrEmpty(splitEmailField[0]) || String.IsNullOrEmpty(splitEmailField[1]))
            {
                return false;
            }

            // check domain part has at least one dot; empty element counted
            splitEmailField = splitEmailField[1].Split(new Char[] { '.' });
            // Example: domain "host" gives 1 part and fails; "mail.example.com" gives 3 parts and
            // passes this check.
            if (splitEmailField.Length < 2)
            {
                return false;
            }

            // check after the dot has value ending
            if (String.IsNullOrEmpty(splitEmailField[0]) || String.IsNullOrEmpty(splitEmailField[1]))
            {
                return false;
            }

            return true;
        }
        #endregion
        #endregion

        #region Contructors
        /// <summary>
        /// The five product values are stored as given and posted unchanged.
        /// </summary>
        public ConnectedFeedbackForm(String applicationId, String applicationVersion, String productCode, String productSno, String screenId)
        {
            InitializeComponent();
            ResetFeedbackType();

            // Disable send feedback
            uxSendFeedback.Text = STR_BTN_TEXT_SEND_FEEDBACK;
            // The description is empty right after InitializeComponent, so this leaves the button
            // disabled.
            uxSendFeedback.Enabled = (uxDescriptionText.Text.Length > 0);

            // Capture screen, disable screenshot controls if failed to capture screen
            try
            {
                // Captures the current process's main window; any exception is swallowed, leaving
                // _screenCapture null.
                ScreenCapture sc = new ScreenCapture();
                _screenCapture = sc.CaptureWindow(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
            }
            catch { }
            // Unchecking as well as disabling ensures no image is attached when the capture is
            // missing.
            if (_screenCapture == null)
            {
                uxIncludeScreenImage.Checked = false;
                uxIncludeScreenImage.Enabled = false;
                uxViewImage.Enabled = false;
            }

            // Save product info fields
            _applicationId = applicationId;
            _applicationVersion = applicationVersion;
            _productCode = productCode;
            _productSno = productSno;
            _screenId = screenId;
        }
        #endregion
    }
}
