using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LicenseWizard.Completion
{
    internal class CompletionPage : UserControl
    {
        private IContainer components;
        private Label lblInfo;
        private Label lblTitle;

        public CompletionPage()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblInfo = new Label();
            this.lblTitle = new Label();
            base.SuspendLayout();

            this.lblInfo.AutoSize = true;
            this.lblInfo.Location = new Point(14, 0x39);
            this.lblInfo.Name = StringDecoder.Decode("");
            this.lblInfo.Size = new Size(0xac, 13);
            this.lblInfo.TabIndex = 13;
            this.lblInfo.Text = StringDecoder.Decode("");

            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 14.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lblTitle.Location = new Point(13, 15);
            this.lblTitle.Name = StringDecoder.Decode("");
            this.lblTitle.Size = new Size(0xb5, 0x18);
            this.lblTitle.TabIndex = 12;
            this.lblTitle.Text = StringDecoder.Decode("VwBpAHoAYQByAGQAIABDAG8AbQBwAGwAZQB0AGUAZAA=");

            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.lblInfo);
            base.Controls.Add(this.lblTitle);
            base.Name = StringDecoder.Decode("");
            base.Size = new Size(0x13d, 0xe3);
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
