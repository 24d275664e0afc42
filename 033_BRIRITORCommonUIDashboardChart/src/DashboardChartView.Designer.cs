namespace BRIRITOR.Common.UI.DashboardChart
{
  partial class DashboardChartView
  {
    private System.ComponentModel.IContainer components = null;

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
      this.pnlDashboardChart = new System.Windows.Forms.Panel();
      this.SuspendLayout();
      // 
      // pnlDashboardChart
      // 
      this.pnlDashboardChart.Location = new System.Drawing.Point(3, 3);
      this.pnlDashboardChart.Name = "pnlDashboardChart";
      this.pnlDashboardChart.Size = new System.Drawing.Size(300, 250);
      this.pnlDashboardChart.TabIndex = 0;
      // 
      // DashboardChartView
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.pnlDashboardChart);
      this.Name = "DashboardChartView";
      this.Size = new System.Drawing.Size(598, 374);
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.Panel pnlDashboardChart;
  }
}
