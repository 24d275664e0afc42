/*
 * Connects a chart model to an abstract chart view. Model change events only set a dirty flag;
 * RefreshData pushes a fresh snapshot to the view when that flag is set, so repeated refresh calls
 * without changes skip redrawing.
 */
using System.Windows.Forms;

namespace BRIRITOR.Common.UI.DashboardChart
{
    public class DashboardChartPresenter
    {
        public IDashboardChartModel aDashboardChartModel;

        public AbsDashboardChartView aDashboardChartView;
        private bool bIsDataChanged;

        public DashboardChartPresenter(IDashboardChartModel ADashboardChartModel,
            AbsDashboardChartView ADashboardChartView)
        {
            aDashboardChartModel = ADashboardChartModel;
            aDashboardChartView = ADashboardChartView;
            // Starting dirty makes the first RefreshData draw even if the model never changes.
            bIsDataChanged = true;
            WireUpViewEvents();
        }

        private void WireUpViewEvents()
        {
            aDashboardChartModel.DataChanged += ViewDataChanged;
        }

        private void ViewDataChanged()
        {
            bIsDataChanged = true;
        }

        public void RefreshData()
        {
            if (bIsDataChanged)
            {
                aDashboardChartView.RefreshData(aDashboardChartModel.GetDashboardChartInfo());
                // Cleared only after the view call returns, so an exception during drawing leaves
                // the flag set and the next refresh retries.
                bIsDataChanged = false;
            }
        }
    }
}
