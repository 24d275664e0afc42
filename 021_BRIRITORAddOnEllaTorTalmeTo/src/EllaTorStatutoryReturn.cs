using System.Runtime.InteropServices;

namespace BRIRITOR.AddOn.EllaTor.TalmeTo
{
    /// <summary>
    /// Result of a statutory (EPF, SOCSO, LHDN) send: Result 0 is success, negative values are
    /// GatewayMgr's StatutoryResult codes; Message holds the gateway's error details.
    /// Fields, not properties, because GatewayMgr passes Message by ref to the web service.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [Guid("6C0E2B4D-3F1A-4E7B-9A52-0D8C4B7E1F39")]
    [ProgId("BRIRITOR.AddOn.EllaTor.TalmeTo.EllaTorStatutoryReturn")]
    public class EllaTorStatutoryReturn
    {
        public int Result;
        public string Message;
    }
}
