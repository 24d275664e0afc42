/*
 * Shows one RSS item at a time in a small COM-visible WinForms control that an ActiveX host can
 * embed. The constructor builds a SimpleRssFeed. Its timer raises RssItemChanged on a worker
 * thread, and the handler moves the call to the UI thread. It strips tags from the description and
 * puts the text into either a clickable link label or a plain label. The two labels sit on top of
 * each other, so only one is shown. Clicking the link opens the item's address only when it is an
 * absolute http or https URI. The static register and unregister methods add and remove the
 * registry entries that let COM hosts list and load the control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.Win32;
using System.Text;
using System.Reflection;
using System.Text.RegularExpressions;

namespace BRIRITOR.Common.UI.ClassicRssComponent
{
    /// <summary>
    /// This is implementation of an ActiveX UserControl
    /// which provides RSS services.
    /// <br />
    /// This implementes the IRssControl interface.
    /// </summary>
    [ProgId("BRIRITOR.Common.UI.ClassicRssComponent.RssControl")]
    [System.Runtime.InteropServices.ClassInterface(ClassInterfaceType.None)]
    [Guid("F7DACA40-C736-4079-A58D-87F7472057CC")]
    [ComVisible(true)]
    public class RssControl : UserControl, IRssControl
    {
        #region Public constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RssControl"/> class.
        /// </summary>
        public RssControl()
        {
            InitializeComponent();
            _rssFeed = new SimpleRssFeed();
            // Rotates to the next item every 10000 ms, that is every 10 seconds.
            _rssFeed.ItemChangingInterval = 10000;
            // 15 * 60 * 1000 = 900000 ms; feeds are fetched again at most this often, and only
            // once the rotation wraps to the start of the list.
            _rssFeed.MinRefreshListInterval = 15 * 60 * 1000; // 15 minutes
            // The handler is called from a timer thread, not the UI thread, which is why
            // RssItemChanged checks InvokeRequired.
            _rssFeed.RssItemChanged += new SimpleRssFeed.RssItemChangedEventHandler(RssItemChanged);
        }

        #endregion

        #region Protected/private fields

        /// <summary>
        /// Owned by this control for its whole life; the public methods forward to it.
        /// </summary>
        private SimpleRssFeed _rssFeed;

        #endregion

        #region Cleaning up any resources being used

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Auto-generated

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label uxRssMsg;
        private System.Windows.Forms.LinkLabel uxRssLink;
        private System.Windows.Forms.PictureBox pictureBox1;
        private ToolTip uxTooltip;

        /// <summary>
        /// The two labels share the same location and size to the right of the 32-pixel icon docked
        /// at the left; RssItemChanged toggles their visibility so only one fills that area.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RssControl));
            this.uxRssMsg = new System.Windows.Forms.Label();
            this.uxRssLink = new System.Windows.Forms.LinkLabel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.uxTooltip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // uxRssMsg
            // 
            this.uxRssMsg.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.uxRssMsg.AutoEllipsis = true;
            this.uxRssMsg.Location = new System.Drawing.Point(35, 0);
            this.uxRssMsg.Margin = new System.Windows.Forms.Padding(0);
            this.uxRssMsg.Name = "uxRssMsg";
            this.uxRssMsg.Size = new System.Drawing.Size(265, 32);
            this.uxRssMsg.TabIndex = 0;
            this.uxRssMsg.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // uxRssLink
            // 
            this.uxRssLink.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.uxRssLink.AutoEllipsis = true;
            this.uxRssLink.Location = new System.Drawing.Point(35, 0);
            this.uxRssLink.Margin = new System.Windows.Forms.Padding(0);
            this.uxRssLink.Name = "uxRssLink";
            this.uxRssLink.Size = new System.Drawing.Size(265, 32);
            this.uxRssLink.TabIndex = 1;
            this.uxRssLink.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.uxRssLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.uxRssLink_LinkClicked);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Left;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // uxTooltip
            // 
            this.uxTooltip.AutoPopDelay = 5000;
            this.uxTooltip.InitialDelay = 500;
            this.uxTooltip.ReshowDelay = 100;
            this.uxTooltip.ShowAlways = true;
            // 
            // RssControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.uxRssLink);
            this.Controls.Add(this.uxRssMsg);
            this.Name = "RssControl";
            this.Size = new System.Drawing.Size(300, 32);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
                    
        #region Public methods

        /// <summary>
        /// This method adds a channel to RSS control
        /// when user opens a document that contains
        /// component code.
        /// e.g. Component code is ABC123.
        /// So the documents RSS URL is built from that component code.
        /// </summary>
        /// <param name="channelUrl"></param>
        public void AddChannel(string channelUrl)
        {
            // A URL already present is ignored by the manager; a new URL starts its first download
            // right away on a background thread.
            _rssFeed.AddChannel(channelUrl);
        }

        /// <summary>
        /// Clear out all the contents in the control.
        /// </summary>
        public void Clear()
        {
            // Empties the feed's item array, so the next timer tick reports that there is no item.
            _rssFeed.RemoveAllChannels();
            this.uxRssMsg.Text = null;
            // Hiding the link also removes the only way to open the last item's address.
            this.uxRssLink.Visible = false;
        }

        #endregion
                 
        #region Drawing related

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);

            // Paints a vertical gradient from near-white at the top edge to a medium blue at the
            // bottom, covering the whole client rectangle after the default background.
            e.Graphics.FillRectangle(new LinearGradientBrush(new Point(0, this.ClientRectangle.Top), new Point(0, this.ClientRectangle.Bottom), Color.FromArgb(255, 244, 248, 252), Color.FromArgb(255, 157, 201, 242)), this.ClientRectangle);

        }

        #endregion

        #region Event handling

        private void uxRssLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {

            // LinkData holds the RssItem that RssItemChanged attached to the single link span.
            RssItem rssItem = e.Link.LinkData as RssItem;
            if (rssItem != null && !string.IsNullOrEmpty(rssItem.Link))
            {
                try
                {
                    Uri linkUri;
                    // Only absolute http or https addresses are handed to the shell; relative
                    // paths, file URIs and other schemes fall through to the error message.
                    if (Uri.TryCreate(rssItem.Link, UriKind.Absolute, out linkUri)
                        && (linkUri.Scheme == Uri.UriSchemeHttp || linkUri.Scheme == Uri.UriSchemeHttps))
                    {
                        // Process.Start with a URI lets the shell open it with the default handler
                        // for that scheme.
                        System.Diagnostics.Process.Start(linkUri.AbsoluteUri);
                    }
                    else
                    {
                        MessageBox.Show("Failed to launch link [" + rssItem.Link + "]");
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures such as the shell having no handler for the address.
                    MessageBox.Show("Failed to launch link ["+ (rssItem.Link != null ? rssItem.Link : "null")  + "]" + Environment.NewLine + ex.Message);
                }
            }
        }

        /// <summary>
        /// Lets Invoke re-enter RssItemChanged with the same item on the UI thread.
        /// </summary>
        private delegate void RssItemChangedDelegate(RssItem rssItem);
        private void RssItemChanged(RssItem rssItem)
        {
            // With no item nothing is changed, so whatever was last shown stays visible.
            if (rssItem == null)
            {
                // This means that there's no rss item to display.
            }
            else
            {
                if (this.InvokeRequired)
                {
                    // Invoke blocks the timer thread until the UI thread has run the handler; the
                    // return keeps the worker-thread call from touching the controls itself.
                    this.Invoke(new RssItemChangedDelegate(RssItemChanged), rssItem);

                    return;
                }

                // Any exception while updating the labels is swallowed, and the display stays as
                // it was.
                try
                {
                    string shortText = null;
                    string tooltip = null;

                    // Strip the HTML markup text
                    if (!string.IsNullOrEmpty(rssItem.Title) && !string.IsNullOrEmpty(rssItem.Description))
                    {
                        // With both fields present, the title is the visible text and the stripped
                        // description becomes the hover tooltip; otherwise whichever field exists
                        // is shown and there is no tooltip.
                        shortText = rssItem.Title;
                        tooltip = StripHtmlText(rssItem.Description);
                    }
                    else if (!string.IsNullOrEmpty(rssItem.Description))
                    {
                        shortText = StripHtmlText(rssItem.Description);
                    }
                    else if (!string.IsNullOrEmpty(rssItem.Title))
                    {
                        shortText = rssItem.Title;
                    }

                    if (!string.IsNullOrEmpty(rssItem.Link))
                    {
                        this.uxRssMsg.Visible = false;
                        this.uxRssLink.Text = shortText;
                        this.uxRssLink.Links.Clear();
                        // One link span covers the whole text, so a click anywhere on it delivers
                        // this item to uxRssLink_LinkClicked.
                        this.uxRssLink.Links.Add(0, shortText.Length, rssItem);

                        this.uxRssLink.Visible = true;

                        // tooltip is null unless both title and description were present; in that
                        // case SetTooltip only clears the earlier tips.
                        SetTooltip(this.uxRssLink, tooltip);
                    }
                    else
                    {
                        this.uxRssLink.Visible = false;
                        this.uxRssMsg.Text = shortText;
                        this.uxRssMsg.Visible = true;

                        SetTooltip(this.uxRssMsg, tooltip);
                               
                    }
                }
                catch
                {
                }

            }
        }

        private void SetTooltip(Control control, string tooltip)
        {
            // Clearing every tip first keeps a stale tooltip from staying on the label that is now
            // hidden.
            uxTooltip.RemoveAll();
            if (!string.IsNullOrEmpty(tooltip))
            {
                uxTooltip.SetToolTip(control, tooltip);
                // For example, a 100-character tip stays up for 7000 ms, while a 40-character one
                // gets the 5000 ms floor.
                uxTooltip.AutoPopDelay = Math.Max(5000, tooltip.Length * 70); // 70ms per character. 1000/70 => around 14 characters per second.
            }
        }


        #endregion

        #region Protected/private methods
        /// <summary>
        /// The lazy match removes each tag separately, so "&lt;b&gt;Hi&lt;/b&gt; there" becomes "Hi
        /// there"; because . skips newlines, a tag split across lines is left in place, and
        /// entities such as &amp;amp; are not decoded.
        /// </summary>
        private static Regex _htmlStripRegex = new Regex(@"<.*?>", RegexOptions.Compiled);
        private static string StripHtmlText(string htmlText)
        {
            return _htmlStripRegex.Replace(htmlText, string.Empty);
        }
        #endregion

        #region COM Registry-related methods

        /// <summary>
        /// Runs when the assembly is registered for COM; key names this class's CLSID entry.
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterClass(string key)
        {
            // Strip off HKEY_CLASSES_ROOT\ from the passed key as I don't need it
            StringBuilder sb = new StringBuilder(key);
            sb.Replace(@"HKEY_CLASSES_ROOT\", "");

            // Open the CLSID\{guid} key for write access
            using (RegistryKey k = Registry.ClassesRoot.OpenSubKey(sb.ToString(), true))
            {
                // If the CLSID key cannot be opened, nothing is written.
                if (k != null)
                {
                    // And create the 'Control' key - this allows it to show up in
                    // the ActiveX control container
                    using (k.CreateSubKey("Control"))
                    {
                    }

                    // Next create the CodeBase entry - needed if not string named and GACced.
                    using (RegistryKey inprocServer32 = k.OpenSubKey("InprocServer32", true))
                    {
                        inprocServer32.SetValue("CodeBase", Assembly.GetExecutingAssembly().CodeBase);
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of RegisterClass, run on unregistration; each deletion tolerates an entry
        /// that is already missing.
        /// </summary>
        [ComUnregisterFunction]
        public static void UnregisterClass(string key)
        {
            // Strip off HKEY_CLASSES_ROOT\ from the passed key as I don't need it
            StringBuilder sb = new StringBuilder(key);
            sb.Replace(@"HKEY_CLASSES_ROOT\", "");

            // Open HKCR\CLSID\{guid} for write access
            using (RegistryKey k = Registry.ClassesRoot.OpenSubKey(sb.ToString(), true))
            {
                if (k != null)
                {
                    // Delete the 'Control' key, but don't throw an exception if it does not exist
                    k.DeleteSubKey("Control", false);
                    using (RegistryKey inprocServer32 = k.OpenSubKey("InprocServer32", true))
                    {
                        // InprocServer32 may already be gone, so the value is removed only when
                        // the key opens.
                        if (inprocServer32 != null)
                        {
                            inprocServer32.DeleteValue("CodeBase", false);
                        }
                    }
                }
            }
        }
    #endregion
    }

}
