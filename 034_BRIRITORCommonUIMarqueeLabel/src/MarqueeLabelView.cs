using System;
using System.Drawing;
using System.Windows.Forms;

namespace BRIRITOR.Common.UI.MarqueeLabel
{
    /// <summary>
    /// Shows the headlines side by side on pnlFlying and moves the panel to the left; once it has
    /// left the control it comes in again from the right edge.
    /// </summary>
    public partial class MarqueeLabelView : UserControl, IMarqueeLabelView
    {
        private const int iStep = 2;
        private const int iGap = 40;
        private bool bStop;

        public MarqueeLabelView()
        {
            InitializeComponent();
        }

        public void RefreshData(MarqueeInfo[] marqueeInfo)
        {
            while (pnlFlying.Controls.Count > 0)
            {
                pnlFlying.Controls[0].Dispose();
            }
            int x = 0;
            foreach (MarqueeInfo aMarqueeInfo in marqueeInfo)
            {
                LinkLabel lblItem = new LinkLabel();
                lblItem.AutoSize = true;
                lblItem.Text = aMarqueeInfo.Title;
                lblItem.Links[0].LinkData = aMarqueeInfo.Link;
                lblItem.LinkClicked += ItemClicked;
                lblItem.Location = new Point(x, 8);
                pnlFlying.Controls.Add(lblItem);
                x += lblItem.PreferredWidth + iGap;
            }
            pnlFlying.Width = x;
        }

        public void ScrollText()
        {
            if (bStop)
            {
                return;
            }
            pnlFlying.Left -= iStep;
            if (pnlFlying.Right < 0)
            {
                pnlFlying.Left = Width;
            }
        }

        public void DisableRSS(bool Stop)
        {
            bStop = Stop;
        }

        private void ItemClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start((string)e.Link.LinkData);
            }
            catch (Exception)
            {
            }
        }
    }
}
