using System.Drawing;
using System.Windows.Forms;

namespace BRIRITOR.Network.LicenseConnector
{
    /// <summary>
    /// Shows an image (the feedback screenshot) in a dialog.
    /// </summary>
    public class ImageViewer : Form
    {
        public ImageViewer(Image image)
        {
            PictureBox uxImage = new PictureBox();
            uxImage.Dock = DockStyle.Fill;
            uxImage.SizeMode = PictureBoxSizeMode.Zoom;
            uxImage.Image = image;
            this.Controls.Add(uxImage);
            this.ClientSize = new Size(640, 480);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Screen Image";
        }
    }
}
