using System.Runtime.InteropServices;

namespace BRIRITOR.Common.UI.DashboardChart
{
    /// <summary>
    /// The COM event source of DashboardChart; the control raises no events.
    /// </summary>
    [Guid("CB28F120-BEC6-4D3E-A9A9-979C6CAD6FF2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDashboardChartEvent
    {
    }
}
