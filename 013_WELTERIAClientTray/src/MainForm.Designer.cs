using System.Drawing;
using System.Windows.Forms;
using WELTERIA.Client;
using WELTERIA.Core.Logging;

namespace WELTERIA.ClientTray
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel uxRootTableLayoutPanel;
        private System.Windows.Forms.TableLayoutPanel uxControlTableLayoutPanel;
        private System.Windows.Forms.Button uxClose;
        private System.Windows.Forms.TableLayoutPanel uxMainTableLayoutPanel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button uxConnection;
        private System.Windows.Forms.Label uxStatus;
        private System.Windows.Forms.Label uxDetail;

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

        private void InitializeComponent()
        {
            this.uxRootTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.uxControlTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.uxClose = new System.Windows.Forms.Button();
            this.uxMainTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.uxConnection = new System.Windows.Forms.Button();
            this.uxStatus = new System.Windows.Forms.Label();
            this.uxDetail = new System.Windows.Forms.Label();
            this.uxRootTableLayoutPanel.SuspendLayout();
            this.uxControlTableLayoutPanel.SuspendLayout();
            this.uxMainTableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // uxRootTableLayoutPanel
            // 
            this.uxRootTableLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.uxRootTableLayoutPanel.ColumnCount = 1;
            this.uxRootTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.uxRootTableLayoutPanel.Controls.Add(this.uxControlTableLayoutPanel, 0, 1);
            this.uxRootTableLayoutPanel.Controls.Add(this.uxMainTableLayoutPanel, 0, 0);
            this.uxRootTableLayoutPanel.Location = new System.Drawing.Point(12, 12);
            this.uxRootTableLayoutPanel.Name = "uxRootTableLayoutPanel";
            this.uxRootTableLayoutPanel.RowCount = 2;
            this.uxRootTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.uxRootTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.uxRootTableLayoutPanel.Size = new System.Drawing.Size(560, 337);
            this.uxRootTableLayoutPanel.TabIndex = 0;
            // 
            // uxControlTableLayoutPanel
            // 
            this.uxControlTableLayoutPanel.AutoSize = true;
            this.uxControlTableLayoutPanel.ColumnCount = 2;
            this.uxControlTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.uxControlTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.uxControlTableLayoutPanel.Controls.Add(this.uxClose, 1, 0);
            this.uxControlTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uxControlTableLayoutPanel.Location = new System.Drawing.Point(0, 308);
            this.uxControlTableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.uxControlTableLayoutPanel.Name = "uxControlTableLayoutPanel";
            this.uxControlTableLayoutPanel.RowCount = 1;
            this.uxControlTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.uxControlTableLayoutPanel.Size = new System.Drawing.Size(560, 29);
            this.uxControlTableLayoutPanel.TabIndex = 0;
            //
            // uxClose
            // 
            this.uxClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.uxClose.Location = new System.Drawing.Point(482, 3);
            this.uxClose.Name = "uxClose";
            this.uxClose.Size = new System.Drawing.Size(75, 23);
            this.uxClose.TabIndex = 0;
            this.uxClose.Text = "Close";
            this.uxClose.UseVisualStyleBackColor = true;
            //
            // uxMainTableLayoutPanel
            // 
            this.uxMainTableLayoutPanel.ColumnCount = 3;
            this.uxMainTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.uxMainTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.uxMainTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.uxMainTableLayoutPanel.Controls.Add(this.label1, 0, 0);
            this.uxMainTableLayoutPanel.Controls.Add(this.uxConnection, 2, 0);
            this.uxMainTableLayoutPanel.Controls.Add(this.uxStatus, 1, 0);
            this.uxMainTableLayoutPanel.Controls.Add(this.uxDetail, 1, 1);
            this.uxMainTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uxMainTableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.uxMainTableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.uxMainTableLayoutPanel.Name = "uxMainTableLayoutPanel";
            this.uxMainTableLayoutPanel.RowCount = 3;
            this.uxMainTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.uxMainTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.uxMainTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.uxMainTableLayoutPanel.Size = new System.Drawing.Size(560, 308);
            this.uxMainTableLayoutPanel.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(37, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Status";
            // 
            // uxConnection
            // 
            this.uxConnection.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.uxConnection.Location = new System.Drawing.Point(482, 3);
            this.uxConnection.Name = "uxConnection";
            this.uxConnection.Size = new System.Drawing.Size(75, 23);
            this.uxConnection.TabIndex = 1;
            this.uxConnection.Text = "Connection";
            this.uxConnection.UseVisualStyleBackColor = true;
            this.uxConnection.Visible = false;
            // 
            // uxStatus
            // 
            this.uxStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uxStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.uxStatus.Location = new System.Drawing.Point(46, 0);
            this.uxStatus.Name = "uxStatus";
            this.uxStatus.Size = new System.Drawing.Size(430, 29);
            this.uxStatus.TabIndex = 2;
            this.uxStatus.Text = "Initializing...";
            this.uxStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // uxDetail
            // 
            this.uxDetail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uxDetail.Location = new System.Drawing.Point(46, 29);
            this.uxDetail.Name = "uxDetail";
            this.uxDetail.Size = new System.Drawing.Size(430, 23);
            this.uxDetail.TabIndex = 3;
            this.uxDetail.Text = "Connecting to WELTERIA service...";
            this.uxDetail.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.uxClose;
            this.ClientSize = new System.Drawing.Size(584, 361);
            this.Controls.Add(this.uxRootTableLayoutPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "WELTERIA Client Control";
            this.uxRootTableLayoutPanel.ResumeLayout(false);
            this.uxRootTableLayoutPanel.PerformLayout();
            this.uxControlTableLayoutPanel.ResumeLayout(false);
            this.uxMainTableLayoutPanel.ResumeLayout(false);
            this.uxMainTableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
