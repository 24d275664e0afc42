/*
 * COM-exposed chart container interface with fixed dispatch ids. Chart data, titles, chart type
 * and label type are all passed as strings, and RefreshCharts redraws.
 */
using System.Runtime.InteropServices;

namespace BRIRITOR.Common.UI.DashboardChart
{
    [Guid("7065ED3C-18A6-4efe-8B93-2A925C22B2C8")]
    public interface IDashboardChart
    {
        [DispId(1)]
        void RefreshCharts();

        [DispId(2)]
        void AddChart(string sValueSetTitle, string sValueSet, string sXaxisValue, string sXAxisTitle,
            string sYAxisTitle, string sChartTitle, string sChartType);

        [DispId(3)]
        void AddPieChart(string sTitleSet, string sValueSet, string sChartTitle, string sTextLabel, string sChartType,
            string sLabelType);
    }

}
