namespace BRIRITOR.Common.UI.MarqueeLabel
{
    partial class MarqueeLabelView
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.pnlFlying = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // pnlFlying
            // 
            this.pnlFlying.Location = new System.Drawing.Point(3, 3);
            this.pnlFlying.Name = "pnlFlying";
            this.pnlFlying.Size = new System.Drawing.Size(0, 33);
            this.pnlFlying.TabIndex = 0;
            // 
            // MarqueeLabelView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlFlying);
            this.Name = "MarqueeLabelView";
            this.Size = new System.Drawing.Size(800, 39);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Panel pnlFlying;
    }
}
