using System.Runtime.InteropServices;

namespace BRIRITOR.Common.UI.ClassicRssComponent
{
    /// <summary>
    /// The COM interface of the RSS control: a host adds feed URLs and clears them.
    /// </summary>
    [Guid("02BF605F-F5F7-4811-AB16-9488A98517DF")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IRssControl
    {
        [DispId(1)]
        void AddChannel(string channelUrl);

        [DispId(2)]
        void Clear();
    }
}
