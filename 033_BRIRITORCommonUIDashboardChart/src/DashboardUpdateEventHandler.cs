/*
 * Parameterless notification the model raises after each change; visible to COM.
 */
using System.Runtime.InteropServices;

namespace BRIRITOR.Common.UI.DashboardChart
{
    [ComVisible(true)]
    public delegate void DashboardDataUpdateEventHandler();
}
