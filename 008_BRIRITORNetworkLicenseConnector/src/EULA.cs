/*
 * Shows a modal, read-only dialog that loads a rich-text license document from a License folder
 * next to the executable. Callers go through the static ShowEULA because the constructor is
 * private. The Load handler reads the file and shows any failure in a message box rather than
 * letting it propagate.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace BRIRITOR.Network.LicenseConnector
{
    internal class EULA : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Button uxClose;
        private RichTextBox uxEula;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.uxClose = new System.Windows.Forms.Button();
            this.uxEula = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // uxClose
            // 
            this.uxClose.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.uxClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.uxClose.Location = new System.Drawing.Point(537, 407);
            this.uxClose.Name = "uxClose";
            this.uxClose.Size = new System.Drawing.Size(75, 23);
            this.uxClose.TabIndex = 0;
            this.uxClose.Text = "Close";
            this.uxClose.UseVisualStyleBackColor = true;
            // 
            // uxEula
            // 
            this.uxEula.Anchor = (System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.uxEula.Location = new System.Drawing.Point(12, 12);
            this.uxEula.Name = "uxEula";
            this.uxEula.ReadOnly = true;
            this.uxEula.Size = new System.Drawing.Size(600, 389);
            this.uxEula.TabIndex = 1;
            this.uxEula.Text = "";
            // 
            // EULA
            // 
            this.AcceptButton = this.uxClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.uxClose;
            this.ClientSize = new System.Drawing.Size(624, 442);
            this.Controls.Add(this.uxEula);
            this.Controls.Add(this.uxClose);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EULA";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "EULA / EURA / Privacy Policy";
            this.Load += new System.EventHandler(this.EULA_Load);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Blocks until the dialog closes; Close, Enter and Escape all end it, since uxClose is
        /// both the accept and cancel button.
        /// </summary>
        public static void ShowEULA()
        {
            EULA eula = new EULA();
            eula.ShowDialog();
        }

        private EULA()
        {
            InitializeComponent();
        }

        private void EULA_Load(object sender, EventArgs e)
        {
            try
            {

                // The path is built from the executable's folder, so the current working directory
                // does not affect which file loads.
                string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Application.ExecutablePath), @"License\License.rtf");
                uxEula.LoadFile(path);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
       }
    }
}
