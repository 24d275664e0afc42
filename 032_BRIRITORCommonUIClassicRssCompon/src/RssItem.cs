using System.Xml;

namespace BRIRITOR.Common.UI.ClassicRssComponent
{
    /// <summary>
    /// One &lt;item&gt; of an RSS channel: its title, description and link.
    /// </summary>
    public class RssItem
    {
        #region Public constructors

        public RssItem(XmlNode itemNode)
        {
            _title = GetChildText(itemNode, "title");
            _description = GetChildText(itemNode, "description");
            _link = GetChildText(itemNode, "link");
        }

        #endregion

        #region Protected/private fields

        private string _title;
        private string _description;
        private string _link;

        #endregion

        #region Public properties

        public string Title
        {
            get { return _title; }
        }

        public string Description
        {
            get { return _description; }
        }

        public string Link
        {
            get { return _link; }
        }

        /// <summary>
        /// An RSS item needs a title or a description; one with neither has nothing to show.
        /// </summary>
        public bool IsValidItem
        {
            get { return !string.IsNullOrEmpty(_title) || !string.IsNullOrEmpty(_description); }
        }

        #endregion

        #region Protected/private methods

        private static string GetChildText(XmlNode node, string name)
        {
            XmlElement element = node[name];
            return element != null ? element.InnerText.Trim() : null;
        }

        #endregion
    }
}
