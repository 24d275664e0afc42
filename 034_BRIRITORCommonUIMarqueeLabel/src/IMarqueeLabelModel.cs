namespace BRIRITOR.Common.UI.MarqueeLabel
{
    public delegate void MarqueeDataUpdateEventHandler();

    /// <summary>
    /// The headlines of the marquee. Feeds add to it from their own threads.
    /// </summary>
    public interface IMarqueeLabelModel
    {
        event MarqueeDataUpdateEventHandler DataChanged;

        void AddItem(MarqueeInfo marqueeInfo);

        void RemoveAll();

        MarqueeInfo[] GetMarqueeInfo();
    }
}
