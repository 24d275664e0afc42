using System;
using System.Drawing;
using System.Windows.Forms;

namespace BRIRITOR.Network.LicenseConnector
{
    /// <summary>
    /// Captures a window of this process as an image.
    /// </summary>
    public class ScreenCapture
    {
        /// <summary>
        /// Throws when the handle is no window of this process (for example 0).
        /// </summary>
        public Image CaptureWindow(IntPtr handle)
        {
            Control window = Control.FromHandle(handle);
            if (window == null)
                throw new ArgumentException("No window for this handle.", "handle");

            Bitmap image = new Bitmap(window.Width, window.Height);
            window.DrawToBitmap(image, new Rectangle(0, 0, window.Width, window.Height));
            return image;
        }
    }
}
