/*
 * A WinForms user control exposed to COM that takes chart data as pipe-delimited strings, converts
 * it to numbers and labels, and stores it in a model. The constructor builds a view and a model
 * and hands both to a presenter, so all three share the same instances. A caller fills the model
 * with AddChart or AddPieChart, then calls RefreshCharts, which sizes the view to this control and
 * asks the presenter to refresh. The static registration pair adds and removes the registry
 * entries used when the class is registered for COM.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace BRIRITOR.Common.UI.DashboardChart
{
  [Guid("0844695C-82FB-45d5-B74E-B5F0E37AB65B")]
  [ProgId("BRIRITOR.Common.UI.DashboardChart")]
  [ClassInterface(ClassInterfaceType.None)]
  [ComSourceInterfaces(typeof(IDashboardChartEvent))]
  public partial class DashboardChart : UserControl , IDashboardChart
  {
    private DashboardChartView aDashboardChartView;
    private DashboardChartPresenter aDashboardChartPresenter;
    private DashboardChartModel aDashboardChartModel;

    #region Constructor
    public DashboardChart()
    {
      InitializeComponent();

      aDashboardChartView = new DashboardChartView();
      aDashboardChartModel = new DashboardChartModel();
      // The presenter gets the same model and view objects held in the fields, so values set
      // through AddChart or AddPieChart are the ones it sees in RefreshData.
      aDashboardChartPresenter = new DashboardChartPresenter(aDashboardChartModel, aDashboardChartView);

      // The view is hosted as a child of this control; the charts it draws appear only through it.
      this.Controls.Add(aDashboardChartView);
    }
    #endregion

    #region Public methods
    public void AddChart(string sValueSetTitle, string sValueSet, 
                         string sXaxisValue, string sXAxisTitle,
                         string sYAxisTitle, string sChartTitle,
                         string sChartType)
    {
      // This runs before any parsing, so it takes effect even if a value below fails to convert.
      aDashboardChartModel.ClearAllBarValue();

      string[] valueArray = sValueSet.Split('|');
      string[] xaxisArray = sXaxisValue.Split('|');

      double value;

      ArrayList barArray = new ArrayList();

      foreach (string item in valueArray)
      {
        value = Convert.ToDouble(item);
        barArray.Add(value);
      }

      {
        // ToArray(typeof(double)) returns a typed Array, which the cast turns into double[].
        double[] aBar = (double[])barArray.ToArray(typeof(double));

        aDashboardChartModel.AddBarValue(aBar);
        aDashboardChartModel.SetValueSetTitle(sValueSetTitle);
        aDashboardChartModel.SetXAxisValue(xaxisArray);
        aDashboardChartModel.SetXAxisTitle(sXAxisTitle);
        aDashboardChartModel.SetYAxisTitle(sYAxisTitle);
        aDashboardChartModel.SetChartTitle(sChartTitle);
        // Stored upper-cased, so "bar" and "BAR" give the same value.
        aDashboardChartModel.SetChartType(sChartType.ToUpper());
      }
    }

    public void AddPieChart(string sTitleSet, string sValueSet,
                         string sChartTitle,string sTextLabel,
                         string sChartType,string sLabelType)
    {
      // Slice n is labelled with title n, and the view indexes the titles by slice, so sTitleSet
      // needs at least as many entries as sValueSet.
      string[] titleArray = sTitleSet.Split('|');
      string[] valueArray = sValueSet.Split('|');

      double value;

      ArrayList barArray = new ArrayList();

      foreach (string item in valueArray)
      {
        value = Convert.ToDouble(item);
        barArray.Add(value);
      }

      {
        double[] aBar = (double[])barArray.ToArray(typeof(double));

        aDashboardChartModel.SetPieValue(aBar);
        aDashboardChartModel.SetXAxisValue(titleArray);
        aDashboardChartModel.SetChartTitle(sChartTitle);
        aDashboardChartModel.SetTextLabel(sTextLabel);
        aDashboardChartModel.SetChartType(sChartType.ToUpper());
        // The view draws value labels only for the exact text "VALUE", so any casing of "value"
        // works here.
        aDashboardChartModel.SetLabelType(sLabelType.ToUpper());
      }
    }

    public void RefreshCharts()
    {
      // The view sizes its graph and panel from its own Width and Height, so it must match this
      // control before the refresh draws.
      aDashboardChartView.Width = this.Width ;
      aDashboardChartView.Height = this.Height ;

      aDashboardChartPresenter.RefreshData();
      this.Invalidate();
    }
    #endregion

    #region COM Registration

    /// <summary>
    /// The key arrives as a full path beginning with HKEY_CLASSES_ROOT\; that prefix is removed so
    /// it can be opened relative to ClassesRoot, then an empty Control subkey is added and the
    /// assembly location is written as CodeBase under InprocServer32.
    /// </summary>
    [ComRegisterFunction()]
    public static void RegisterClass(string key)
    {
      StringBuilder sb = new StringBuilder(key);
      sb.Replace(@"HKEY_CLASSES_ROOT\", "");

      using (Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(sb.ToString(), true))
      {
        Microsoft.Win32.RegistryKey ctrl = k.CreateSubKey("Control");
        ctrl.Close();

        Microsoft.Win32.RegistryKey inprocServer32 = k.OpenSubKey("InprocServer32", true);
        inprocServer32.SetValue("CodeBase", Assembly.GetExecutingAssembly().CodeBase);
        inprocServer32.Close();
        k.Close();
      }
    }

    /// <summary>
    /// Strips the same prefix as RegisterClass and removes the Control subkey; passing false means
    /// a missing subkey does not throw.
    /// </summary>
    [ComUnregisterFunction()]
    public static void UnregisterClass(string key)
    {
      StringBuilder sb = new StringBuilder(key);
      sb.Replace(@"HKEY_CLASSES_ROOT\", "");

      using (Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(sb.ToString(), true))
      {
        k.DeleteSubKey("Control", false);
        k.OpenSubKey("InprocServer32", true);
        k.DeleteSubKey("CodeBase", false);
        k.Close();
      }
    }

    #endregion
  }
}
