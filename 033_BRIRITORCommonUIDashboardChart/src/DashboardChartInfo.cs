/*
 * Plain data holder describing one chart: titles, axis labels, colours, label mode, chart type, a
 * growing list of value arrays and a separate pie value array. The model keeps one instance, edits
 * it through the setters and hands the view a field-by-field copy.
 */
using System.Collections.Generic;

namespace BRIRITOR.Common.UI.DashboardChart
{
    public class DashboardChartInfo
    {
        /// <summary>
        /// Starts empty rather than null, so addValueSet and ClearValueSets work on a fresh
        /// instance.
        /// </summary>
        private List<double[]> dValueSet = new List<double[]>();
        private string[] saColor;
        private string[] saXAxisValue;
        private string sChartTitle;
        private string sUnit;
        private string sValueSetTitle;
        private string sXAxisTitle;
        private string sYAxisTitle;
        private double[] dPieValue;
        private DashboardChartModel.eChartType eChartType;
        private DashboardChartModel.eLabelType eLabelType;

        public double[] PieValue
        {
            get { return dPieValue; }
            set { dPieValue = value; }
        }

        public string[] Color
        {
            get { return saColor; }
            set { saColor = value; }
        }

        /// <summary>
        /// The getter returns a new list holding the same arrays, so adding to or clearing the
        /// result leaves this object's list unchanged. The setter stores the given list itself, so
        /// later addValueSet calls on this object also append to the caller's list.
        /// </summary>
        public List<double[]> ValueSet
        {
            get { return new List<double[]>(dValueSet); }
            set { dValueSet = value; }
        }

        public void ClearValueSets()
        {
            dValueSet.Clear();
        }
        /// <summary>
        /// Appends one more array, so repeated calls build up several series in call order until
        /// ClearValueSets empties the list.
        /// </summary>
        public void addValueSet(double[] DValueSet)
        {
            dValueSet.Add(DValueSet);
        }

        public string ChartTitle
        {
            get { return sChartTitle; }
            set { sChartTitle = value; }
        }

        public string XAxisTitle
        {
            get { return sXAxisTitle; }
            set { sXAxisTitle = value; }
        }

        public string[] XAxisValue
        {
            get { return saXAxisValue; }
            set { saXAxisValue = value; }
        }

        public string YAxisTitle
        {
            get { return sYAxisTitle; }
            set { sYAxisTitle = value; }
        }

        public string ValueSetTitle
        {
            get { return sValueSetTitle; }
            set { sValueSetTitle = value; }
        }

        public string TextLabel
        {
            get { return sUnit; }
            set { sUnit = value; }
        }

        public DashboardChartModel.eLabelType LabelType
        {
            get { return eLabelType; }
            set { eLabelType = value; }
        }
        public DashboardChartModel.eChartType ChartType
        {
            get { return eChartType; }
            set { eChartType = value; }
        }
    }
}
