/*
 * A setup step that lets the user choose the folder where an activation file will be written.
 * SetAppPath reads an XML settings file in the application folder, named after the executing
 * assembly, to seed the folder box and a file name format; Browse can then replace the folder.
 * GetLicenseActInfoData joins folder and formatted name into the license info, so SetAppPath
 * should run first or the format stays empty.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using BRIRITOR.Common.UI.TabOrder;
using System.IO;
using System.Xml;
using Jayrock.Json;

namespace ActivationSetup
{
    [TabOrderAspect()]
    internal partial class ActivationPathControl : Validation.IValidatable, Host.IActivationHost
    {

        /// <summary>
        /// Stays empty unless the settings file supplies it; string.Format on an empty format
        /// yields an empty name, so the built path then ends at the separator.
        /// </summary>
        private string fileNameFormat = "";
        private string appPath = "";
        private string activationTitle = StringDecoder.j("TABpAGMAZQBuAHMAZQAgAEEAYwB0AGkAdgBhAHQAaQBvAG4A");

        public ActivationPathControl()
        {
            //This call is required by the Windows Form Designer.
            InitializeComponent();
        }
        public void SetAppPath(string path)
        {
            appPath = path;
            string settingsFile = appPath + StringDecoder.j("XAA=") + Assembly.GetExecutingAssembly().GetName().Name + StringDecoder.j("LgB4AG0AbAA=");
            // When the settings file is missing, the folder box and file name format keep their
            // current values.
            if (File.Exists(settingsFile))
            {
                LoadSettings(settingsFile, StringDecoder.j("YwBvAG4AZgBpAGcAdQByAGEAdABpAG8AbgAvAEwAaQBjAGUAbgBzAGUAQQBjAHQAaQB2AGEAdABpAG8AbgAuAFUASQAuAEIAcgBvAHcAcwBlAFIAZQBxAEYAaQBsAGUA"));
            }
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            // Seeding SelectedPath opens the dialog at the current folder; the box is then
            // refreshed from SelectedPath whichever button closed the dialog.
            folderBrowserDialog.SelectedPath = txtAppSettingPath.Text;
            folderBrowserDialog.ShowDialog();
            txtAppSettingPath.Text = folderBrowserDialog.SelectedPath;
        }

        private void LoadSettings(string fileName, string sectionPath)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            // If the section is not in the file, SelectSingleNode returns null and this line
            // throws; every child node also needs the looked-up attribute.
            XmlNodeList nodes = doc.SelectSingleNode(sectionPath).ChildNodes;
            string name;
            foreach (XmlNode node in nodes)
            {
                name = node.Attributes[StringDecoder.j("bgBhAG0AZQA=")].Value;
                if (name == StringDecoder.j("ZABlAGYAYQB1AGwAdABCAHIAbwB3AHMAZQBQAGEAdABoAA=="))
                {
                    txtAppSettingPath.Text = node.InnerText;
                }
                // Both checks run for each node, so when a name repeats, the last matching node
                // wins.
                if (name == StringDecoder.j("ZABlAGYAYQB1AGwAdABGAGkAbABlAE4AYQBtAGUA"))
                {
                    fileNameFormat = node.InnerText;
                }
            }
        }

        public  string GetFileNameFormat()
        {
            return fileNameFormat;
        }

        public  void GetLicenseActInfoData(ref b.LicenseActInfo licenseInfo, ref BRIRITOR.License.LicenseActivation.IProduct product)
        {
            // The format's {0} placeholder is filled with the value from cl2dMu1kIf, and the
            // joined path is handed to n5lyFfj1m.
            licenseInfo.n5lyFfj1m(txtAppSettingPath.Text + StringDecoder.j("XAA=") + string.Format(fileNameFormat, licenseInfo.cl2dMu1kIf()));
        }

        public  void SetLicenseActInfoData(ref b.LicenseActInfo licenseInfo, ref BRIRITOR.License.LicenseActivation.IProduct product)
        {

        }

        public  bool IsValidated()
        {
            // Both branches return true; a missing folder is created first, and CreateDirectory
            // throws instead of returning when it cannot create it.
            if (!Directory.Exists(txtAppSettingPath.Text))
            {
                Directory.CreateDirectory(txtAppSettingPath.Text);
                return true;
            }

            return true;
        }
    }
}
