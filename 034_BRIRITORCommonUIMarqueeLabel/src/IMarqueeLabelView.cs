namespace BRIRITOR.Common.UI.MarqueeLabel
{
    /// <summary>
    /// The view is a UserControl holding the panel "pnlFlying" that carries the headlines.
    /// </summary>
    public interface IMarqueeLabelView
    {
        void RefreshData(MarqueeInfo[] marqueeInfo);

        void ScrollText();

        void DisableRSS(bool Stop);
    }
}
