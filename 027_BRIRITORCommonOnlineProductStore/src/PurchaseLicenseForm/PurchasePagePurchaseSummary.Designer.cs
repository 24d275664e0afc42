using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace BRIRITOR.Common.OnlineProductStore.PurchaseLicenseForm
{
	partial class PurchasePagePurchaseSummary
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

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.uxItemLayoutPanel = new BRIRITOR.Common.OnlineProductStore.Common.FilledFlowLayoutPanel();
			this.SuspendLayout();
			// 
			// uxItemLayoutPanel
			// 
			this.uxItemLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.uxItemLayoutPanel.AutoScroll = true;
			this.uxItemLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.uxItemLayoutPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.uxItemLayoutPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
			this.uxItemLayoutPanel.Location = new System.Drawing.Point(13, 13);
			this.uxItemLayoutPanel.Name = "uxItemLayoutPanel";
			this.uxItemLayoutPanel.Size = new System.Drawing.Size(444, 314);
			this.uxItemLayoutPanel.TabIndex = 0;
			this.uxItemLayoutPanel.WrapContents = false;
			// 
			// PurchasePagePurchaseSummary
			// 
			this.Controls.Add(this.uxItemLayoutPanel);
			this.MinimumSize = new System.Drawing.Size(470, 340);
			this.Name = "PurchasePagePurchaseSummary";
			this.Padding = new System.Windows.Forms.Padding(10);
			this.Size = new System.Drawing.Size(470, 340);
			this.ResumeLayout(false);
		}

		#endregion

		private BRIRITOR.Common.OnlineProductStore.Common.FilledFlowLayoutPanel uxItemLayoutPanel;
	}
}
