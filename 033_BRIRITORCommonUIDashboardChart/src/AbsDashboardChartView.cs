/*
 * Base WinForms control that turns a chart description into drawing. RefreshData picks one of
 * three abstract render methods by the description's chart type, and a subclass supplies the
 * actual line, bar and pie drawing.
 */
using System.Windows.Forms;

namespace BRIRITOR.Common.UI.DashboardChart
{
    public abstract class AbsDashboardChartView : UserControl
    {
        protected abstract void LineChart(DashboardChartInfo dashboardChartInfo);

        protected abstract void BarChart(DashboardChartInfo dashboardChartInfo);

        protected abstract void PieChart(DashboardChartInfo dashboardChartInfo);

        public void RefreshData(DashboardChartInfo dashboardChartInfo)

        {
            // A chart type value outside the three named cases falls through and draws nothing.
            switch (dashboardChartInfo.ChartType)
            {
                case DashboardChartModel.eChartType.LINE:
                    LineChart(dashboardChartInfo);
                    break;
                case DashboardChartModel.eChartType.BAR:
                    BarChart(dashboardChartInfo);
                    break;
                case DashboardChartModel.eChartType.PIE:
                    PieChart(dashboardChartInfo);
                    break;
            }
        }
    }
}
