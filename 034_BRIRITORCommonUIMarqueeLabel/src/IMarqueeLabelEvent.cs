using System.Runtime.InteropServices;

namespace BRIRITOR.Common.UI.MarqueeLabel
{
    /// <summary>
    /// The COM event source of MarqueeLabel; the control raises no events.
    /// </summary>
    [Guid("D74BD210-7688-4FFA-B5B6-474971929F61")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IMarqueeLabelEvent
    {
    }
}
