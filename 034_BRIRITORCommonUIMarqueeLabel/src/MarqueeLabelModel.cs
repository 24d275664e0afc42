using System.Collections.Generic;

namespace BRIRITOR.Common.UI.MarqueeLabel
{
    public class MarqueeLabelModel : IMarqueeLabelModel
    {
        public event MarqueeDataUpdateEventHandler DataChanged;

        private List<MarqueeInfo> lMarqueeInfo = new List<MarqueeInfo>();

        public void AddItem(MarqueeInfo marqueeInfo)
        {
            lock (lMarqueeInfo)
            {
                lMarqueeInfo.Add(marqueeInfo);
            }
            OnDataChanged();
        }

        public void RemoveAll()
        {
            lock (lMarqueeInfo)
            {
                lMarqueeInfo.Clear();
            }
            OnDataChanged();
        }

        /// <summary>
        /// A copy, so the view never reads the list while a feed thread adds to it.
        /// </summary>
        public MarqueeInfo[] GetMarqueeInfo()
        {
            lock (lMarqueeInfo)
            {
                return lMarqueeInfo.ToArray();
            }
        }

        private void OnDataChanged()
        {
            MarqueeDataUpdateEventHandler handler = DataChanged;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
