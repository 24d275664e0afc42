/*
 * Runs at setup to create the two files that Lock reads later. Install takes the target directory
 * from the installer context. It writes one encrypted line, built from today's date plus a new
 * GUID, to a key file. It then uses BinaryFormatter to serialize a list of day strings covering
 * countDays days from today to a data file. Each file is created only when it is absent, so
 * running the installer again keeps the first key and the first day window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace BRIRITOR.License.LicenseManager
{
    /// <summary>
    /// 使用 Lock 加密，并生成密钥文件
    /// </summary>
    [RunInstaller(true)]
    public class LicenseManagerInstaller : Installer
    {
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Length of the allowed window written at install; 60 gives today plus the next 59 days.
        /// </summary>
        private int countDays = 60;
        private string InstallPath = Directory.GetParent(Assembly.GetExecutingAssembly().FullName).FullName;//开发使用默认项目目录
        private string _keyfile = LicenseTextHelper.DecodeBase64("");
        private string fileName = LicenseTextHelper.DecodeBase64("ewAwAH0ALgBEAGEAdABhAC4AZABhAHQA");
        public LicenseManagerInstaller()
        {
            InitializeComponent();
            // string.Format fills the decoded templates with this class's namespace; Lock does the
            // same with its own namespace, which is identical, so both resolve the same file
            // names.
            fileName = string.Format(fileName, this.GetType().Namespace);
            _keyfile = string.Format(_keyfile, this.GetType().Namespace);
        }
        
        public override void Install(IDictionary stateSaver)
        {
            try
            {
                string com = LicenseTextHelper.DecodeBase64("PABSAFMAQQBLAGUAeQBWAGEAbAB1AGUAGbA7IK5NzpBhNHCKbRI3RZYCPcE2QAbJsNP6VPoNCYKARGLFNWW5XO0ADQP0FKXRimUNGOfBvXVLBJ5ZAgMGQOPTUCGeTCjYKzRpWYuUXrIKBXULNfQEQQEOCwPiHYnYMUZiSMvYXMDGEXfMeUIOTSMOqUBRYJURiOQFDDkDRcOHQJCJOcXzHRZLRtURLVeKwMBaYL8GQBOVWNiEEDPtIRHNESV3NJHVHbWjRKpWMRJ4CCDOYBINOJXUijJaMCCUSUQ3LA4CnQEULKURYgD2DNOXAGCxUKsKGnCJMMSIURPwKGVTVwIIQCEAOHWyWO3HSSRPEUDGtCJwOHVBSLMyNH7ZDrQLXGGXXHXMLXhJWsQ3EN7PcaG3KEtYvoJKDYJTHoBmAF8TftPXCNfWWqKUGRYUBkQvLPPOkCOsODBLKeBgKKTOQmT4DM3ASIWRBDaULGJISEXRtHI5LDLDTzFkOKvQlrQiPKcHLZE0UOjVYxURKB9BOHS1LMlPfBImLW6NXPFZCVbGbUEyXO2KKZCjILVHBpNQROCAFTAFHHpCZhAISGiGzCKqTQ5OSEGfSJDKPrP3OW4CTlCVGRUCWfArCGjHQjXsXLtUmJThXX1V");
                int bits = 1024;

                // When stateSaver is null, InstallPath keeps its field value and base.Install is
                // not run.
                if (stateSaver != null)
                {

                    // The target directory is the parent of the path given by a named installer
                    // context parameter.
                    InstallPath = Directory.GetParent(Context.Parameters[LicenseTextHelper.DecodeBase64("YQBzAHMAZQBtAGIAbAB5AHAAYQB0AGgA")]).FullName;
                    base.Install(stateSaver);
                }

                string mindpath = InstallPath  + LicenseTextHelper.DecodeBase64("XAA=")  + _keyfile;

                if (!File.Exists(mindpath))
                {
                    //产生密钥
                    string perdate = string.Format(LicenseTextHelper.DecodeBase64("ewAwADoAMAAwADAAMAB9AA=="), DateTime.Now.Year) + string.Format(LicenseTextHelper.DecodeBase64("ewAwADoAMAAwAH0A"),DateTime.Now.Month) + string.Format(LicenseTextHelper.DecodeBase64("ewAwADoAMAAwAH0A"), DateTime.Now.Day);
                    perdate += Guid.NewGuid().ToString();
                    BRIRITOR.License.TelroRex.EncryptionTool _encryptool = new BRIRITOR.License.TelroRex.EncryptionTool();
                    string strdata = _encryptool.EncryptString(perdate, bits, com);
                    using (StreamWriter sw = new StreamWriter(mindpath, false))
                    {
                        sw.WriteLine(strdata);
                        sw.Close();
                    }
                }

                string syndata = InstallPath + LicenseTextHelper.DecodeBase64("XAA=") + fileName;
                // An existing data file is left as it is, so a reinstall does not extend the day
                // window.
                if (!File.Exists(syndata))
                {
                    List<String> listday = new List<string>();

                    DateTime dt = DateTime.Now;
                    for (int i = 0; i < countDays; i++)
                    {
                        listday.Add(string.Format(LicenseTextHelper.DecodeBase64("ewAwADoAMAAwADAAMAB9AA=="), dt.Year) + string.Format(LicenseTextHelper.DecodeBase64("ewAwADoAMAAwAH0A"), dt.Month) + string.Format(LicenseTextHelper.DecodeBase64("ewAwADoAMAAwAH0A"), dt.Day));
                        // AddDays handles month and year rollover, so each entry is a real
                        // calendar day.
                        dt = dt.AddDays(1);
                    }
                    //序列化
                    using (Stream flstream = File.Open(syndata, FileMode.Create))
                    {
                        BinaryFormatter bformatter = new BinaryFormatter();
                        bformatter.Serialize(flstream, listday);
                        flstream.Close();//关闭
                    }

                }
            }
            catch (Exception ex)
            {
                // Every failure surfaces as a plain Exception with a fixed message; ex is not
                // attached as the inner exception.
                throw new Exception("安装出现异常，请与系统管理员联系");
            }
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
            components = new System.ComponentModel.Container();
        }
    }
}
