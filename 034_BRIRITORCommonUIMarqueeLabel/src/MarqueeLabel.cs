/*
 * A scrolling headline strip is hosted as a Windows Forms user control that can also be exposed as
 * a COM/ActiveX control. The constructor builds a model, a view and a presenter over them, and
 * places the view inside itself. AddRSS loads feed items into the model on a background thread,
 * and ResetRSS empties it. A designer timer calls RefreshView on every tick so the presenter
 * redraws from the model. Static register and unregister hooks add or remove the registry entries
 * that COM hosts need.
 */
namespace BRIRITOR.Common.UI.MarqueeLabel
{
    using System;
    using System.Drawing;
    using System.Text;
    using System.Xml;
    using System.Threading;
    using System.Windows;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.Runtime.InteropServices;


    /// <summary>
    /// The fixed Guid is the class id COM clients use, and events are raised through
    /// IMarqueeLabelEvent. ClassInterfaceType.None means COM sees only the explicitly implemented
    /// IMarqueeLabel.
    /// </summary>
    [
    Guid("8DF767A2-B7FA-4305-B6CE-1203C328B255"),
    ComSourceInterfaces(typeof(IMarqueeLabelEvent)),
    ProgId("BRIRITOR.Common.UI.MarqueeLabel"),
    ClassInterface(ClassInterfaceType.None)
    ]
    public class MarqueeLabel : System.Windows.Forms.UserControl , IMarqueeLabel
    {
        #region Internal Class Members
        /// <summary>
        /// Enabled in InitializeComponent with no Interval set, so it fires at the WinForms default
        /// of 100 ms and drives every scroll step.
        /// </summary>
        private System.Windows.Forms.Timer timerRefresh;
        /// <summary>
        /// Joins the model and view. RefreshView here and the feed loader both go through it.
        /// </summary>
        private MarqueeLabelPresenter aMarqueeLabelPresenter;
        private IMarqueeLabelView aMarqueeLabelView;
        private IMarqueeLabelModel aMarqueeLabelModel;
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region Constructor/Destructor
        #region Clean up any resources being used
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }
        #endregion

        ~MarqueeLabel()
        {
        }
        #endregion

        #region Member controls
        #region Components Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timerRefresh = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // timerRefresh
            // 
            this.timerRefresh.Enabled = true;
            this.timerRefresh.Tick += new System.EventHandler(this.timerRefresh_Tick);
            // 
            // MarqueeLabel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Name = "MarqueeLabel";
            this.Size = new System.Drawing.Size(800, 39);
            this.Resize += new System.EventHandler(this.MarqueeLabel_Resize);
            this.ResumeLayout(false);
        }
        #endregion  Components Designer generated code
        #endregion

        #region General members
        /// <summary>
        /// False until the first refresh has placed the scrolling panel at its start position.
        /// </summary>
        bool bCheck = false;
        #endregion

        public MarqueeLabel()
            : base()
        {
            // The view and model are created before InitializeComponent, and the presenter after
            // it. The presenter needs both parts, and the view is then added as a child so it
            // becomes visible.
            aMarqueeLabelView = new MarqueeLabelView();
            aMarqueeLabelModel = new MarqueeLabelModel();
            InitializeComponent();
            aMarqueeLabelPresenter = new MarqueeLabelPresenter(aMarqueeLabelModel, aMarqueeLabelView);
            Controls.Add((UserControl)aMarqueeLabelView);
        }

        #region Marquee Label
        #region Methods
        /// <summary>
        /// Each call starts its own thread, so several feeds can load at once. Their items
        /// accumulate in the model until ResetRSS is called.
        /// </summary>
        public void AddRSS(string SUrl)
        {
            Thread tRSS = new Thread(new ParameterizedThreadStart(LoadRSS));
            tRSS.Start(SUrl);
        }

        public void ResetRSS()
        {
            aMarqueeLabelModel.RemoveAll();
        }

        /// <summary>
        /// On the first call only, the view's child named pnlFlying is moved near the right edge.
        /// With the default width of 800 it lands at x = 780, y = 3, so scrolling starts from the
        /// right. The view must contain a control with that name.
        /// </summary>
        public void RefreshView()
        {
            if (!bCheck)
            {
                ((UserControl)aMarqueeLabelView).Controls["pnlFlying"].Location = new Point(Width - 20, 3);
                bCheck = true;
            }
            aMarqueeLabelPresenter.RefreshView();
        }

        public void DisableRSS(bool Stop)
        {
            aMarqueeLabelView.DisableRSS(Stop);
        }

        /// <summary>
        /// Runs on the worker thread with the URL boxed as an object, as ParameterizedThreadStart
        /// requires.
        /// </summary>
        private void LoadRSS(object OUrl)
        {
            string SUrl = (string)OUrl;
            XmlTextReader rssReader;
            XmlDocument rssDoc;
            XmlNode nodeRss = null;
            XmlNode nodeChannel = null;
            XmlNode nodeItem;

            try
            {
                rssReader = new XmlTextReader(SUrl);
                // A null resolver stops the reader and document from fetching external DTDs or
                // entities while loading the feed.
                rssReader.XmlResolver = null;
                rssDoc = new XmlDocument();
                rssDoc.XmlResolver = null;
                rssDoc.Load(rssReader);
                // If several top-level nodes are named rss, the last one wins. If none exists,
                // nodeRss stays null, and the next loop throws into the general catch, so nothing
                // is added.
                for (int i = 0; i < rssDoc.ChildNodes.Count; i++)
                {
                    if (rssDoc.ChildNodes[i].Name == "rss")
                    {
                        nodeRss = rssDoc.ChildNodes[i];
                    }
                }
                for (int i = 0; i < nodeRss.ChildNodes.Count; i++)
                {
                    if (nodeRss.ChildNodes[i].Name == "channel")
                    {
                        nodeChannel = nodeRss.ChildNodes[i];
                    }
                }
                for (int j = 0; j < nodeChannel.ChildNodes.Count; j++)
                {
                    // Each item element must contain title and link children. Otherwise the
                    // indexer yields null, the exception is swallowed, and items added before it
                    // stay in the model.
                    if (nodeChannel.ChildNodes[j].Name == "item")
                    {
                        nodeItem = nodeChannel.ChildNodes[j];
                        aMarqueeLabelModel.AddItem(new MarqueeInfo(nodeItem["title"].InnerText, nodeItem["link"].InnerText));
                    }
                }
                aMarqueeLabelPresenter.RefreshView();
            }
            catch (System.Net.WebException)
            {
                // When the feed cannot be fetched, these three fixed messages are added instead,
                // all sharing one link. No refresh is called here, so they appear on the timer's
                // next tick.
                string[] SRss = {  "BRIRITOR Software cater for all SMIs & SMEs business needs, i.e. BRIRITOR Accounting, BRIRITOR Inventory & Billing, BRIRITOR Payroll & Human Resource Management, BRIRITOR Point of Sale, BRIRITOR Time Attendance System, BRIRITOR Lawyer Client’s Account",
                    "You can participate in any BRIRITOR activities nationwide via “Event Calendar” located in BRIRITOR Website, it is free of charge. Check it out!",
                    "For more BRIRITOR Software information or training needs, visit www.software-vendor.example or call 555-0100" };

                foreach (string SItem in SRss)
                {
                    aMarqueeLabelModel.AddItem(new MarqueeInfo(SItem, "www.software-vendor.example"));
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #endregion

        #region COM Registration Methods
        // Registers the class for COM
        [ComRegisterFunction]
        public static void RegisterClass(string key)
        {
            // Strip off HKEY_CLASSES_ROOT\ from the passed key as I don't need it
            StringBuilder sb = new StringBuilder(key);
            // COM passes a full path such as HKEY_CLASSES_ROOT\CLSID\{guid}. Removing the root
            // prefix leaves a path relative to Registry.ClassesRoot.
            sb.Replace(@"HKEY_CLASSES_ROOT\", "");

            // Open the CLSID\{guid} key for write access
            Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);

            // And create the 'Control' key - this allows it to show up in
            // the ActiveX control container
            Microsoft.Win32.RegistryKey ctrl = k.CreateSubKey("Control");
            ctrl.Close();

            // Next create the CodeBase entry - needed if not string named and GACced.
            Microsoft.Win32.RegistryKey inprocServer32 = k.OpenSubKey("InprocServer32", true);
            inprocServer32.SetValue("CodeBase", System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
            inprocServer32.Close();

            // Finally close the main key
            k.Close();
        }

        /// <summary>
        /// Reverses RegisterClass using the same key-path stripping. It tolerates a missing Control
        /// key and a missing InprocServer32 key.
        /// </summary>
        [ComUnregisterFunction]
        public static void UnregisterClass(string key)
        {
            StringBuilder sb = new StringBuilder(key);
            sb.Replace(@"HKEY_CLASSES_ROOT\", "");

            // Open HKCR\CLSID\{guid} for write access
            Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);

            // Delete the 'Control' key, but don't throw an exception if it does not exist
            k.DeleteSubKey("Control", false);

            // Next open up InprocServer32
            Microsoft.Win32.RegistryKey inprocServer32 = k.OpenSubKey("InprocServer32", true);

            // And delete the CodeBase value, again not throwing if missing
            if (inprocServer32 != null)
            {
                inprocServer32.DeleteValue("CodeBase", false);
                inprocServer32.Close();
            }
            
            // Finally close the main key
            k.Close();
        }
        #endregion

        #region Event Handler
        /// <summary>
        /// Keeps the hosted view the same size as this control whenever the control is resized.
        /// </summary>
        private void MarqueeLabel_Resize(object sender, System.EventArgs e)
        {
            ((UserControl)aMarqueeLabelView).Width = Width;
            ((UserControl)aMarqueeLabelView).Height = Height;
        }

        private void timerRefresh_Tick(object sender, EventArgs e)
        {
            RefreshView();
        }
        #endregion
    }
}
