namespace BRIRITOR.Common.UI.MarqueeLabel
{
    /// <summary>
    /// One headline of the marquee and the link it opens.
    /// </summary>
    public class MarqueeInfo
    {
        private string sTitle;
        private string sLink;

        public MarqueeInfo(string STitle, string SLink)
        {
            sTitle = STitle;
            sLink = SLink;
        }

        public string Title
        {
            get { return sTitle; }
        }

        public string Link
        {
            get { return sLink; }
        }
    }
}
