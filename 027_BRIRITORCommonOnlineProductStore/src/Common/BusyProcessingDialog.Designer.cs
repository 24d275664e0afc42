using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace BRIRITOR.Common.OnlineProductStore.Common
{
	partial class BusyProcessingDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
			this.uxMessage = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// uxMessage
			// 
			this.uxMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.uxMessage.Location = new System.Drawing.Point(12, 9);
			this.uxMessage.Name = "uxMessage";
			this.uxMessage.Size = new System.Drawing.Size(270, 104);
			this.uxMessage.TabIndex = 0;
			this.uxMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// BusyProcessingDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(294, 122);
			this.ControlBox = false;
			this.Controls.Add(this.uxMessage);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BusyProcessingDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "BusyProcessingDialog";
			this.ResumeLayout(false);
		}

		#endregion

		private Label uxMessage;
	}
}
