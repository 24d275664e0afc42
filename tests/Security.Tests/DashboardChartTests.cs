using System.Linq;
using System.Windows.Forms;
using BRIRITOR.Common.UI.DashboardChart;
using Xunit;
using ZedGraph;

public class DashboardChartTests
{
    static ZedGraphControl Graph(DashboardChart chart)
    {
        Control panel = chart.Controls[0].Controls["pnlDashboardChart"];
        return (ZedGraphControl)Assert.Single(panel.Controls.Cast<Control>());
    }

    [Fact]
    public void AddChartDrawsTheValuesAndReplacesTheChartOnTheNextRefresh()
    {
        using (DashboardChart chart = new DashboardChart { Width = 600, Height = 400 })
        {
            chart.AddChart("Sales", "3|5|2|8", "Jan|Feb|Mar|Apr", "Month", "RM", "Monthly sales", "line");
            chart.RefreshCharts();
            GraphPane pane = Graph(chart).GraphPane;
            Assert.Equal("Monthly sales", pane.Title.Text);
            LineItem line = pane.CurveList.OfType<LineItem>().Last();
            Assert.Equal(new[] { 3.0, 5, 2, 8 }, Enumerable.Range(0, line.Points.Count).Select(i => line.Points[i].Y));
            Assert.Equal(new[] { "Jan", "Feb", "Mar", "Apr" }, pane.XAxis.Scale.TextLabels);

            chart.AddChart("Sales", "1|2", "Q1|Q2", "Quarter", "RM", "Quarterly", "Bar");
            chart.RefreshCharts();
            pane = Graph(chart).GraphPane;
            Assert.Equal("Quarterly", pane.Title.Text);
            Assert.Equal(2, pane.CurveList.OfType<BarItem>().Last().Points.Count);
        }
    }

    [Fact]
    public void PieChartHasOneLabelledSlicePerValue()
    {
        using (DashboardChart chart = new DashboardChart { Width = 600, Height = 400 })
        {
            chart.AddPieChart("A|B|C", "1|2|3", "Share", "Total 6", "pie", "value");
            chart.RefreshCharts();
            PieItem[] slices = Graph(chart).GraphPane.CurveList.OfType<PieItem>().ToArray();
            Assert.Equal(new[] { "A", "B", "C" }, slices.Select(s => s.Label.Text));
            Assert.Equal(new[] { 1.0, 2, 3 }, slices.Select(s => s.Value));
            Assert.All(slices, s => Assert.Equal(PieLabelType.Value, s.LabelType));
        }
    }

    [Fact]
    public void RefreshWithoutNewDataKeepsTheChartAndAnUnknownTypeIsRefused()
    {
        using (DashboardChart chart = new DashboardChart { Width = 600, Height = 400 })
        {
            chart.AddChart("Sales", "3|5", "Jan|Feb", "Month", "RM", "Sales", "BAR");
            chart.RefreshCharts();
            ZedGraphControl first = Graph(chart);
            chart.RefreshCharts();
            Assert.Same(first, Graph(chart));

            Assert.Throws<System.ArgumentException>(() => chart.AddChart("S", "1", "X", "x", "y", "T", "AREA"));
        }

        DashboardChartModel model = new DashboardChartModel(); // no presenter listens yet
        model.SetChartTitle("Sales");
        Assert.Equal("Sales", model.GetDashboardChartInfo().ChartTitle);
    }
}
