using System.Windows.Forms;

namespace BRIRITOR.Common.UI.MarqueeLabel
{
    public class MarqueeLabelPresenter
    {
        public IMarqueeLabelModel aMarqueeLabelModel;

        public IMarqueeLabelView aMarqueeLabelView;
        private volatile bool bIsDataChanged;

        public MarqueeLabelPresenter(IMarqueeLabelModel AMarqueeLabelModel, IMarqueeLabelView AMarqueeLabelView)
        {
            aMarqueeLabelModel = AMarqueeLabelModel;
            aMarqueeLabelView = AMarqueeLabelView;
            bIsDataChanged = true;
            aMarqueeLabelModel.DataChanged += ViewDataChanged;
        }

        private void ViewDataChanged()
        {
            bIsDataChanged = true;
        }

        /// <summary>
        /// Puts new headlines into the view when the model changed, then moves them one step.
        /// </summary>
        public void RefreshView()
        {
            // A feed thread calls this too; the view is only touched on its own thread.
            Control view = (Control)aMarqueeLabelView;
            if (view.InvokeRequired)
            {
                view.BeginInvoke(new MethodInvoker(RefreshView));
                return;
            }
            if (bIsDataChanged)
            {
                bIsDataChanged = false;
                aMarqueeLabelView.RefreshData(aMarqueeLabelModel.GetMarqueeInfo());
            }
            aMarqueeLabelView.ScrollText();
        }
    }
}
