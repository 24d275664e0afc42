/*
 * Minimal model contract the presenter needs: subscribe to DataChanged and read snapshots through
 * GetDashboardChartInfo, plus basic series and title setters.
 */
namespace BRIRITOR.Common.UI.DashboardChart
{
    public interface IDashboardChartModel
    {
        event DashboardDataUpdateEventHandler DataChanged;

        void AddBarValue(double[] dValue);

        void ClearAllBarValue();

        void SetChartTitle(string STitle);
        void SetXAxisTitle(string STitle);
        void SetYAxisTitle(string STitle);

        DashboardChartInfo GetDashboardChartInfo();
    }

}
