using System.Runtime.InteropServices;

namespace BRIRITOR.Common.UI.MarqueeLabel
{
    /// <summary>
    /// The COM interface of the marquee label.
    /// </summary>
    [Guid("821D2184-C44F-4312-BB33-E1879CCB11BE")]
    public interface IMarqueeLabel
    {
        [DispId(1)]
        void AddRSS(string SUrl);

        [DispId(2)]
        void ResetRSS();

        [DispId(3)]
        void RefreshView();

        [DispId(4)]
        void DisableRSS(bool Stop);
    }
}
