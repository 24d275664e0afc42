/*
 * Shows a small dialog where the user picks a folder and exports a text file of hardware and
 * operating-system details gathered by Win32SysInfo, ending with a line holding a HashTool hash of
 * everything collected. SetAppPath should be called before the form is shown, so that a default
 * folder from an XML settings file can prefill the read-only path box. Export runs six collection
 * calls in a fixed order. Each call writes one section through a single StreamWriter and appends
 * the same lines to a shared StringBuilder that feeds the hash. After an export attempt, whether
 * it succeeds or fails, the form disposes itself, as it does on cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using BRIRITOR.License.LicenseFiles;
using BRIRITOR.License.TelroRex;
using System.IO;
using System.Xml;

namespace BRIRITOR.License.LicenseActivation
{
    public class ExportHardwareInfo : Form
    {
        private IContainer components;
        private TextBox txtPath;
        private Button btnBrowse;
        private Label lblDescription;
        private Button btnExport;
        private FolderBrowserDialog folderBrowserDialog;
        private Button btnCancel;

        /// <summary>
        /// Stays empty until SetAppPath runs and is used only to locate the settings file.
        /// </summary>
        private string _appPath = "";
        private string caption = StringDecoder.Decode("TABpAGMAZQBuAHMAZQAgAEEAYwB0AGkAdgBhAHQAaQBvAG4A");

        public ExportHardwareInfo()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ExportHardwareInfo));
            this.txtPath = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.lblDescription = new System.Windows.Forms.Label();
            this.btnExport = new System.Windows.Forms.Button();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.btnCancel = new System.Windows.Forms.Button();
            base.SuspendLayout();

            this.txtPath.BorderStyle = BorderStyle.FixedSingle;
            this.txtPath.Location = new System.Drawing.Point(12, 48);
            this.txtPath.Name = StringDecoder.Decode("dAB4AHQAUABhAHQAaAA=");
            this.txtPath.ReadOnly = true;
            this.txtPath.Size = new System.Drawing.Size(308, 20);
            this.txtPath.TabIndex = 22;

            this.btnBrowse.Location = new System.Drawing.Point(325, 45);
            this.btnBrowse.Name = StringDecoder.Decode("YgB0AG4AQgByAG8AdwBzAGUA");
            this.btnBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnBrowse.TabIndex = 21;
            this.btnBrowse.Text = StringDecoder.Decode("");
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new EventHandler(btnBrowse_Click);

            this.lblDescription.AutoSize = true;
            this.lblDescription.Location = new System.Drawing.Point(9, 22);
            this.lblDescription.Name = StringDecoder.Decode("");
            this.lblDescription.Size = new System.Drawing.Size(311, 13);
            this.lblDescription.TabIndex = 20;
            this.lblDescription.Text = StringDecoder.Decode("");

            this.btnExport.Location = new System.Drawing.Point(245, 172);
            this.btnExport.Name = StringDecoder.Decode("YgB0AG4ARQB4AHAAbwByAHQA");
            this.btnExport.Size = new System.Drawing.Size(75, 23);
            this.btnExport.TabIndex = 23;
            this.btnExport.Text = StringDecoder.Decode("");
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new EventHandler(btnExport_Click);

            this.btnCancel.Location = new System.Drawing.Point(326, 172);
            this.btnCancel.Name = StringDecoder.Decode("");
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 24;
            this.btnCancel.Text = StringDecoder.Decode("JgBDAGEAbgBjAGUAbAA=");
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(btnCancel_Click);

            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(413, 207);
            base.Controls.Add(this.btnCancel);
            base.Controls.Add(this.btnExport);
            base.Controls.Add(this.txtPath);
            base.Controls.Add(this.btnBrowse);
            base.Controls.Add(this.lblDescription);
            base.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            base.MaximumSize = new System.Drawing.Size(429, 243);
            base.Name = StringDecoder.Decode("RQB4AHAAbwByAHQASABhAHIAZAB3AGEAcgBlAEkAbgBmAG8A");
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = StringDecoder.Decode("RQB4AHAAbwByAHQAIABIAGEAcgBkAHcAYQByAGUAIABJAG4AZgBvAHIAbQBhAHQAaQBvAG4A");
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        public void SetAppPath(string appPath)
        {
            _appPath = appPath;
            // The settings path joins the given folder with the executing assembly's name. If
            // appPath is empty, the result is a relative path.
            string configFile = _appPath + StringDecoder.Decode("XAA=") + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + StringDecoder.Decode("LgB4AG0AbAA=");
            // If there is no settings file, the path box stays empty until the user browses.
            if (File.Exists(configFile))
            {
                LoadSettings(configFile, StringDecoder.Decode("YwBvAG4AZgBpAGcAdQByAGEAdABpAG8AbgAvAEwAaQBjAGUAbgBzAGUAQQBjAHQAaQB2AGEAdABpAG8AbgAuAEUAeABwAG8AcgB0AEgAYQByAGQAdwBhAHIAZQBJAG4AZgBvAA=="));
            }
        }

        private void LoadSettings(string configFile, string xpath)
        {
            XmlDocument doc = new XmlDocument();
            // A null resolver stops the XML loader from fetching external DTDs or entities.
            doc.XmlResolver = null;
            doc.Load(configFile);
            // Each child of the selected node must have a name attribute. If several children
            // match the key, the last match wins.
            XmlNodeList nodes = doc.SelectSingleNode(xpath).ChildNodes;
            string name;

            foreach (XmlNode node in nodes)
            {
                name = node.Attributes[StringDecoder.Decode("bgBhAG0AZQA=")].Value;
                if (name == StringDecoder.Decode("ZABlAGYAYQB1AGwAdABCAHIAbwB3AHMAZQBQAGEAdABoAA=="))
                {
                    txtPath.Text = node.InnerText;
                }
            }
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            // The dialog opens at the current path. Its result is not checked, so the box gets
            // whatever SelectedPath holds afterwards.
            folderBrowserDialog.SelectedPath = txtPath.Text;
            folderBrowserDialog.ShowDialog();
            txtPath.Text = folderBrowserDialog.SelectedPath;
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            base.UseWaitCursor = true;
            this.Cursor = Cursors.WaitCursor;

            try
            {
                // CreateDirectory also creates missing parent folders. An empty or invalid path
                // throws, which the catch below handles.
                if (!Directory.Exists(txtPath.Text))
                {
                    Directory.CreateDirectory(txtPath.Text);
                }

                // The machine name becomes the output file's base name. It stays empty if the
                // environment reports none.
                string machineName = "";
                if (Environment.MachineName != null && Environment.MachineName.Length > 0)
                {
                    machineName = Environment.MachineName;
                }

                string fileName = txtPath.Text + StringDecoder.Decode("XAA=") + machineName + StringDecoder.Decode("");
                Win32SysInfo sysInfo = new Win32SysInfo();

                // Passing false overwrites any existing file instead of appending to it.
                using (StreamWriter writer = new StreamWriter(fileName, false))
                {
                    StringBuilder allInfo = new StringBuilder();
                    // A fresh list for each section keeps earlier sections from being written
                    // again.
                    List<string> lines = new List<string>();
                    sysInfo.GetWin32_ProcessorInfo(ref lines);
                    WriteSection(writer, lines, allInfo);

                    lines = new List<string>();
                    sysInfo.GetWin32_LogicalDiskInfo(ref lines);
                    WriteSection(writer, lines, allInfo);

                    lines = new List<string>();
                    sysInfo.GetWin32_PhysicalMemoryInfo(ref lines);
                    WriteSection(writer, lines, allInfo);

                    lines = new List<string>();
                    sysInfo.GetWin32_NetworkAdapterInfo(ref lines);
                    WriteSection(writer, lines, allInfo);

                    lines = new List<string>();
                    sysInfo.GetWin32_BaseBoardInfo(ref lines);
                    WriteSection(writer, lines, allInfo);

                    lines = new List<string>();
                    sysInfo.GetWin32_OperatingSystemInfo(ref lines);
                    WriteSection(writer, lines, allInfo);

                    HashTool hashTool = new HashTool();
                    // The hash input is every collected line joined with no separators, in section
                    // order. Reordering the sections or lines changes the hash.
                    string hashValue = hashTool.GetHashValue(allInfo.ToString());
                    writer.WriteLine(StringDecoder.Decode("SABWAGEAbAB1AGUAIAA6ACAA") + hashValue);
                    writer.Close();
                }

                MessageBox.Show(StringDecoder.Decode("") + fileName, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception)
            {
                // Any failure, whether creating the folder, querying hardware or writing the file,
                // ends here with an error box.
                base.UseWaitCursor = false;
                this.Cursor = Cursors.Default;
                MessageBox.Show(StringDecoder.Decode("RgBhAGkAbAAgAHQAbwAgAGUAeABwAG8AcgB0ACAAaABhAHIAZAB3AGEAcgBlACAAaQBuAGYAbwByAG0AYQB0AGkAbwBuAC4A"), caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            
            base.UseWaitCursor = false;
            this.Cursor = Cursors.Default;
            // Closes the form after either outcome.
            btnCancel_Click(null, null);
        }

        /// <summary>
        /// Each line goes to both the file and the hash buffer. The blank line after a section is
        /// written to the file only, so it does not affect the hash.
        /// </summary>
        private void WriteSection(StreamWriter writer, List<string> lines, StringBuilder allInfo)
        {
            foreach (string line in lines)
            {
                writer.WriteLine(line);
                allInfo.Append(line);
            }
            writer.WriteLine("");
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Disposing closes the form. Both the cancel button and the end of an export use this
            // path.
            base.Dispose();
        }
    }
}
