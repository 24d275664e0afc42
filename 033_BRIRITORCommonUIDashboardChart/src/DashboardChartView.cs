/*
 * Draws the chart data as a ZedGraph control inside a single panel, with one override each for
 * line, bar and pie charts. Each override builds a new ZedGraphControl, styles its pane from the
 * DashboardChartInfo fields, disposes whatever the panel held, and adds the new graph, so only one
 * chart is shown at a time. The graph and panel are sized from the view's current Width and
 * Height, so the view must be sized before any of these run.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ZedGraph;


namespace BRIRITOR.Common.UI.DashboardChart
{
  public partial class DashboardChartView : AbsDashboardChartView
  {
    public DashboardChartView()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Each double[] in ValueSet becomes one curve titled ValueSetTitle.
    /// </summary>
    protected override void LineChart(DashboardChartInfo dashboardChartInfo)
    {
      ZedGraphControl zGraph = new ZedGraphControl();
      zGraph.GraphPane.CurveList.Clear();

      GraphPane myPane = zGraph.GraphPane;

      myPane.Chart.Border.IsVisible = false;
      myPane.Border.IsVisible = false;

      myPane.Title.Text = dashboardChartInfo.ChartTitle;
      myPane.Title.FontSpec.Family = "Arial";
      myPane.Title.FontSpec.Size = 20;

      myPane.XAxis.Title.Text = dashboardChartInfo.XAxisTitle;
      myPane.XAxis.Title.FontSpec.Family = "Arial";
      myPane.XAxis.Title.FontSpec.Size = 12;

      myPane.YAxis.Title.Text = dashboardChartInfo.YAxisTitle;
      myPane.YAxis.Title.FontSpec.Family = "Arial";
      myPane.YAxis.Title.FontSpec.Size = 12;

      // lItem ends up as the last curve added; if ValueSet is empty it stays this unlabelled empty
      // curve, so the styling below always has a target, and only that one curve gets it.
      LineItem lItem = myPane.AddCurve(null, null, null, Color.Aqua, SymbolType.Circle);

      foreach (double[] value in dashboardChartInfo.ValueSet)
      {
        lItem = myPane.AddCurve(dashboardChartInfo.ValueSetTitle, null, value, Color.Aqua, SymbolType.Circle);

      }
      lItem.Symbol.Fill = new Fill(Color.Aqua);
      lItem.Symbol.Size = 6;
      lItem.Line.Width = 1.2F;

      // With x values passed as null, points sit at ordinal positions 1, 2, 3 and take their
      // labels from XAxisValue in the same order.
      myPane.XAxis.Type = AxisType.Text;
      myPane.XAxis.MajorTic.IsOpposite = false;
      myPane.XAxis.MinorTic.IsOpposite = false;
      myPane.XAxis.Color = Color.Gray;
      myPane.YAxis.Color = Color.Gray;
      myPane.XAxis.Scale.TextLabels = dashboardChartInfo.XAxisValue;
      myPane.XAxis.Scale.FontSpec.Angle = 65;
      myPane.XAxis.Scale.FontSpec.Family = "Arial";
      myPane.XAxis.Scale.FontSpec.Size = 12;

      myPane.YAxis.Scale.FontSpec.Family = "Arial";
      myPane.YAxis.Scale.FontSpec.Size = 12;
      myPane.YAxis.MajorTic.IsOpposite = false;
      myPane.YAxis.MinorTic.IsOpposite = false;

      myPane.Legend.FontSpec.Family = "Arial";
      myPane.Legend.FontSpec.Size = 12;
      myPane.Legend.Position = LegendPos.BottomCenter;
      myPane.Legend.Location = new Location(0.95F, 0.15F, CoordType.PaneFraction, AlignH.Right, AlignV.Top);
      myPane.Legend.IsHStack = true;
      myPane.Legend.Border.IsVisible = false;

      // Pan and zoom are turned off only for the line chart; the bar and pie methods leave the
      // control's settings as they are.
      zGraph.IsEnableHPan = false;
      zGraph.IsEnableHZoom = false;
      zGraph.IsEnableVPan = false;
      zGraph.IsEnableVZoom = false;

      // Both gradient colours are white, so the 45 degree angle has no visible effect and the
      // chart area is plain white.
      myPane.Chart.Fill = new Fill(Color.White, Color.White, 45.0F);

      // Leaves a 10 pixel margin: a 598 by 374 view gives a 588 by 364 graph inside a 598 by 374
      // panel.
      zGraph.Size = new Size(this.Width - 10, this.Height - 10);
      // AxisChange recomputes the axis ranges from the added data; it has to come after the curves
      // are added and before Refresh, or the scales would not fit the values.
      zGraph.AxisChange();
      zGraph.Refresh();

      // Disposing a WinForms control removes it from its parent's Controls, so Count drops on each
      // pass and the loop ends with the earlier graph freed rather than only detached.
      while (pnlDashboardChart.Controls.Count > 0)
        pnlDashboardChart.Controls[0].Dispose();
      pnlDashboardChart.Controls.Clear();
      pnlDashboardChart.Controls.Add(zGraph);

      pnlDashboardChart.Size = new Size(this.Width, this.Height);

    }


    /// <summary>
    /// Same flow as LineChart, but each array in ValueSet becomes one dark orange bar series.
    /// </summary>
    protected override void BarChart(DashboardChartInfo dashboardChartInfo)
    {
      ZedGraphControl zGraph = new ZedGraphControl();
      zGraph.GraphPane.CurveList.Clear();

      GraphPane myPane = zGraph.GraphPane;

      myPane.Chart.Border.IsVisible = false;
      myPane.Border.IsVisible = false;

      myPane.Title.Text = dashboardChartInfo.ChartTitle;
      myPane.Title.FontSpec.Family = "Arial";
      myPane.Title.FontSpec.Size = 20;

      myPane.XAxis.MajorTic.IsOpposite = false;
      myPane.XAxis.MinorTic.IsOpposite = false;
      myPane.XAxis.Title.Text = dashboardChartInfo.XAxisTitle;
      myPane.XAxis.Title.FontSpec.Family = "Arial";
      myPane.XAxis.Title.FontSpec.Size = 14;

      myPane.YAxis.MajorTic.IsOpposite = false;
      myPane.YAxis.MinorTic.IsOpposite = false;
      myPane.YAxis.Title.Text = dashboardChartInfo.YAxisTitle;
      myPane.YAxis.Title.FontSpec.Family = "Arial";
      myPane.YAxis.Title.FontSpec.Size = 14;

      // As with the line chart, bItem ends as the last series added, so the border and gradient
      // fill below apply to that series only.
      BarItem bItem = myPane.AddBar(null, null, null, Color.DarkOrange);
      //since there is only 1 set of data, we shld loop thru dashboardChartInfo.ValueSet only once
      foreach (double[] value in dashboardChartInfo.ValueSet)
      {
        bItem = myPane.AddBar(dashboardChartInfo.ValueSetTitle, null, value, Color.DarkOrange);
      }

      myPane.XAxis.Color = Color.Gray;
      myPane.XAxis.Type = AxisType.Text;
      myPane.XAxis.Scale.TextLabels = dashboardChartInfo.XAxisValue;
      myPane.XAxis.Scale.FontSpec.Angle = 80;
      myPane.XAxis.Scale.FontSpec.Size = 14;
      myPane.XAxis.Scale.FontSpec.Family = "Arial";

      myPane.YAxis.Color = Color.Gray;
      myPane.YAxis.Scale.FontSpec.Size = 14;
      myPane.YAxis.Scale.FontSpec.Family = "Arial";

      myPane.Legend.FontSpec.Family = "Arial";
      myPane.Legend.FontSpec.Size = 12;
      myPane.Legend.Position = LegendPos.BottomCenter;
      myPane.Legend.Location = new Location(0.95F, 0.15F, CoordType.PaneFraction, AlignH.Right, AlignV.Top);
      myPane.Legend.Border.IsVisible = false;

      bItem.Bar.Border.IsVisible = false;
      // Fills each bar with a gradient running from OrangeRed to DarkOrange.
      bItem.Bar.Fill = new Fill(Color.OrangeRed, Color.DarkOrange, Color.DarkOrange);
      myPane.Chart.Fill = new Fill(Color.White, Color.White, 0.0F);
      // Here the old graph is disposed before the new one is sized; the order does not matter
      // because the new graph is not in the panel yet.
      while (pnlDashboardChart.Controls.Count > 0)
        pnlDashboardChart.Controls[0].Dispose();

      zGraph.Size = new Size(this.Width - 10, this.Height - 10);

      zGraph.AxisChange();
      zGraph.Refresh();

      pnlDashboardChart.Controls.Clear();
      pnlDashboardChart.Controls.Add(zGraph);

      pnlDashboardChart.Size = new Size(this.Width, this.Height);

    }

    /// <summary>
    /// Adds one slice per PieValue entry, taking the slice's colour and label by its position.
    /// </summary>
    protected override void PieChart(DashboardChartInfo dashboardChartInfo)
    {
      ZedGraphControl zGraph = new ZedGraphControl();
      GraphPane myPane = zGraph.GraphPane;

      myPane.Title.Text = dashboardChartInfo.ChartTitle;
      myPane.Title.FontSpec.Size = 20;
      myPane.Title.FontSpec.Family = "Arial";

      myPane.Fill = new Fill(Color.White, Color.White, 270.0f);
      myPane.Chart.Fill.Type = FillType.None;
      myPane.Border.IsVisible = false;

      myPane.Legend.Position = LegendPos.BottomCenter;
      myPane.Legend.Location = new Location(0.95F, 0.15F, CoordType.PaneFraction, AlignH.Right, AlignV.Top);
      myPane.Legend.FontSpec.Size = 14;
      myPane.Legend.IsHStack = true;
      myPane.Legend.Border.IsVisible = false;

      // A pipe-separated list of comma-separated RGB triples; slice n uses entry n, so the first
      // slice "193,39,45" becomes Color.FromArgb(193, 39, 45).
      string colorCode = "193,39,45|247,147,30|252,238,33|140,198,63|0,104,55|0,113,188|46,49,146|102,45,145|204,153,204|223,223,223|0,0,0|198,156,109";

      string[] colorCodeSplit = colorCode.Split('|');
      int index = 0;

      foreach (double count in dashboardChartInfo.PieValue)
      {
        double volume = count;
        string[] values = colorCodeSplit[index].Split(',');

        // The same colour is passed twice for a solid fill, 0.0 leaves the slice unpulled from the
        // centre, and the label is the entry of XAxisValue at this slice's index.
        PieItem aPieItem = myPane.AddPieSlice(volume, 
                                              Color.FromArgb(Convert.ToInt32(values[0]), Convert.ToInt32(values[1]), Convert.ToInt32(values[2])), 
                                              Color.FromArgb(Convert.ToInt32(values[0]), Convert.ToInt32(values[1]), Convert.ToInt32(values[2])), 
                                              270.0f, 
                                              0.0, 
                                              dashboardChartInfo.XAxisValue[index]);
        aPieItem.LabelDetail.FontSpec.Size = 14;
        aPieItem.LabelDetail.FontSpec.Family = "Arial";
        aPieItem.LabelDetail.FontSpec.FontColor = Color.Black;
        aPieItem.LabelDetail.FontSpec.Border.IsVisible = false;
        aPieItem.Color = Color.FromArgb(Convert.ToInt32(values[0]), Convert.ToInt32(values[1]), Convert.ToInt32(values[2]));

        // Only the exact text "VALUE" shows raw numbers; any other label type, including an empty
        // one, shows percentages.
        if (dashboardChartInfo.LabelType.ToString() == "VALUE")
          aPieItem.LabelType = PieLabelType.Value;
        else
          aPieItem.LabelType = PieLabelType.Percent;


        aPieItem.Border.IsVisible = false;

        index++;
      }

      // Placed at 5% across and 85% down the pane; with left and bottom alignment the text grows
      // rightward and upward from that point.
      TextObj aTextObj = new TextObj("   " + dashboardChartInfo.TextLabel, 0.05F, 0.85F, CoordType.PaneFraction);
      aTextObj.Location.AlignH = AlignH.Left;
      aTextObj.Location.AlignV = AlignV.Bottom;
      aTextObj.FontSpec.Border.Color = Color.Silver;
      aTextObj.FontSpec.StringAlignment = StringAlignment.Far;
      aTextObj.FontSpec.Family = "Arial";
      aTextObj.FontSpec.Size = 14;
      myPane.GraphObjList.Add(aTextObj);
      while (pnlDashboardChart.Controls.Count > 0)
        pnlDashboardChart.Controls[0].Dispose();
      
      zGraph.Size = new Size(this.Width - 10, this.Height - 10);

      // Run for the pie chart too, so the pane layout is computed before Refresh draws it.
      zGraph.AxisChange();
      zGraph.Refresh();

      pnlDashboardChart.Controls.Clear();
      pnlDashboardChart.Controls.Add(zGraph);
      
      pnlDashboardChart.Size = new Size(this.Width, this.Height);
    }

  }
}
