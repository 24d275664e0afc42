/*
 * Chart model that owns one DashboardChartInfo and changes it only through setter methods. Each
 * setter writes one field and then raises DataChanged, which a presenter uses to mark its view
 * stale. Readers get a separate copy from GetDashboardChartInfo, so later setter calls do not
 * alter an object already handed out. Chart and label types arrive as strings and are parsed into
 * the nested enums.
 */
using System;
using System.Runtime.CompilerServices;

namespace BRIRITOR.Common.UI.DashboardChart
{
    public class DashboardChartModel : IDashboardChartModel
    {
        public enum eChartType { LINE, BAR, PIE }
        public enum eLabelType { PERCENT, VALUE }

        /// <summary>
        /// Makes the compiler-generated add and remove accessors of the event lock on the instance,
        /// so subscribing and unsubscribing from different threads are serialized.
        /// </summary>
        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public event DashboardDataUpdateEventHandler DataChanged;

        /// <summary>
        /// The caller-supplied instance is kept, not copied, so changes the caller makes to it
        /// directly bypass DataChanged.
        /// </summary>
        private DashboardChartInfo aDashboardChartInfo;

        public DashboardChartModel(DashboardChartInfo dashboardChartInfo)

        {
            aDashboardChartInfo = dashboardChartInfo;
        }

        public DashboardChartModel()
        {
            aDashboardChartInfo = new DashboardChartInfo();
        }

        /// <summary>
        /// Adds a whole array as one more series; repeated calls accumulate until ClearAllBarValue.
        /// </summary>
        public void AddBarValue(double[] dValue)
        {
            aDashboardChartInfo.addValueSet(dValue);
            DataChanged?.Invoke();
        }

        public void SetValueSetTitle(string STitle)
        {
            aDashboardChartInfo.ValueSetTitle = STitle;
            DataChanged?.Invoke();
        }

        public void SetChartTitle(string STitle)
        {
            aDashboardChartInfo.ChartTitle = STitle;
            DataChanged?.Invoke();
        }

        public void SetXAxisTitle(string STitle)
        {
            aDashboardChartInfo.XAxisTitle = STitle;
            DataChanged?.Invoke();
        }

        public void SetXAxisValue(string[] STitle)
        {
            aDashboardChartInfo.XAxisValue = STitle;
            DataChanged?.Invoke();
        }

        public void SetYAxisTitle(string STitle)
        {
            aDashboardChartInfo.YAxisTitle = STitle;
            DataChanged?.Invoke();
        }

        /// <summary>
        /// Enum.Parse ignores case, so "bar" or "Bar" give BAR and "1" gives BAR by its numeric
        /// value. An unknown name throws before the field changes and before DataChanged fires.
        /// </summary>
        public void SetChartType(string SChartType)
        {
            aDashboardChartInfo.ChartType = (eChartType)Enum.Parse(typeof(eChartType), SChartType, true);
            DataChanged?.Invoke();
        }

        public void SetPieValue(double[] dValue)
        {
            aDashboardChartInfo.PieValue = dValue;
            DataChanged?.Invoke();
        }

        public void SetTextLabel(string sTextLabel)
        {
            aDashboardChartInfo.TextLabel = sTextLabel;
            DataChanged?.Invoke();
        }

        /// <summary>
        /// "percent" parses to PERCENT; parsing follows the same rules as SetChartType.
        /// </summary>
        public void SetLabelType(string sLabelType)
        {
            aDashboardChartInfo.LabelType = (eLabelType)Enum.Parse(typeof(eLabelType), sLabelType, true);
            DataChanged?.Invoke();
        }


        public void ClearAllBarValue()
        {
            aDashboardChartInfo.ClearValueSets();
            DataChanged?.Invoke();
        }

        /// <summary>
        /// Builds a new info object field by field. The value list becomes a new list over the same
        /// arrays, and the colour, x-axis and pie arrays are the same array objects, so only the
        /// list itself is independent of the model.
        /// </summary>
        public DashboardChartInfo GetDashboardChartInfo()
        {
            var lDashboardChartInfo = new DashboardChartInfo();
            lDashboardChartInfo.ValueSet = aDashboardChartInfo.ValueSet;
            lDashboardChartInfo.ValueSetTitle = aDashboardChartInfo.ValueSetTitle;
            lDashboardChartInfo.XAxisTitle = aDashboardChartInfo.XAxisTitle;
            lDashboardChartInfo.XAxisValue = aDashboardChartInfo.XAxisValue;
            lDashboardChartInfo.YAxisTitle = aDashboardChartInfo.YAxisTitle;
            lDashboardChartInfo.ChartTitle = aDashboardChartInfo.ChartTitle;
            lDashboardChartInfo.ChartType = aDashboardChartInfo.ChartType;
            lDashboardChartInfo.Color = aDashboardChartInfo.Color;
            lDashboardChartInfo.PieValue = aDashboardChartInfo.PieValue;
            lDashboardChartInfo.TextLabel = aDashboardChartInfo.TextLabel;
            lDashboardChartInfo.LabelType = aDashboardChartInfo.LabelType;



            return lDashboardChartInfo;
        }
    }
}
