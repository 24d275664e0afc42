using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using ActivationSettings;
using ActivationSetup;
using b;
using BRIRITOR.License.LicenseActivation;
using Host;
using LicenseWizard.LicenseType;
using Xunit;

namespace Security.Tests
{
    // 002: the licence activation pages, hosted as a wizard host would (IActivationHost).
    public class LicenseActivationTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "act-" + Guid.NewGuid().ToString("N"));

        public LicenseActivationTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        private class Product : IProduct
        {
            public Dictionary<string, string> GetLicenseType(string code) { return new Dictionary<string, string> { { "S", "Single" }, { "M", "Multi" } }; }
            public LicenseUserType GetLicenseUserType(string licenseType) { return licenseType == "Multi" ? LicenseUserType.MultiUser : LicenseUserType.SingleUser; }
            public string GetSerialNo(string licenseType) { return "SN-" + licenseType; }
            public bool SerialNoIsExist(string serialNo) { return false; }
            public bool IsAccounting(string productCode) { return false; }
            public bool IsValidProduct(string productCode, string serialNo) { return false; }
            public string GetProductTitle(string productCode) { return ""; }
            public string GetProductTitleBySerial(string productSerial) { return ""; }
            public List<string> GetMultiUserSerialNo(string productCode) { return new List<string>(); }
            public List<string> GetSingleUserSerialNo(string productCode) { return new List<string>(); }
            public string GetProductVersion() { return ""; }
            public string GetMultiUserSerial(string singleUserSerialNo) { return ""; }
            public string GetPayRollLicenseType(string serialNo) { return ""; }
            public string GetPosLicenseType(string serialNo) { return ""; }
        }

        private static LicenseActInfo Customer()
        {
            LicenseActInfo info = new LicenseActInfo();
            info.SetCompanyName("ACME TRADING"); info.SetRegistrationNo("123456-A"); info.SetRegistrationOption(true);
            info.SetAddress1("1 Main St"); info.SetAddress2("Block B"); info.SetAddress3("Level 3");
            info.SetCity("Springfield"); info.SetPostCode("12345"); info.SetContactPerson("Jane Doe");
            info.SetContactNo("(012) 34567890"); info.SetContactNoExt("12"); info.SetFax("(012) 34567891");
            info.SetMobile("(013) 1234567"); info.SetEmail("jane@example.com"); info.SetWebsite("example.com");
            info.SetPurchaseFromPartner("Partner Co"); info.SetPurchaseFromAssociate("Associate Co");
            info.SetContactPerson2("John Roe"); info.SetContactNo2("(014) 76543210"); info.SetEmail2("john@example.com");
            return info;
        }

        // Runs action while closing each message box the page shows; returns how many it showed.
        private static int CountMessageBoxes(Action action)
        {
            int shown = 0;
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        if (form.GetType().Name == "MessageBoxForm" && form.Text == StringDecoder.Decode("TABpAGMAZQBuAHMAZQAgAEEAYwB0AGkAdgBhAHQAaQBvAG4A"))
                        {
                            shown++;
                            form.Close();
                            break;
                        }
                    }
                };
                timer.Start();
                action();
            }
            return shown;
        }

        // The settings file the pages read: <appPath>/BRIRITOR.xml, built from the page's own
        // (encoded) section path, with one child per (name, text).
        private void WriteConfig(string encodedSection, params string[] nameText)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode parent = doc;
            foreach (string part in StringDecoder.Decode(encodedSection).Split('/'))
            {
                parent = parent.AppendChild(doc.CreateElement(part));
            }
            for (int i = 0; i < nameText.Length; i += 2)
            {
                XmlElement item = doc.CreateElement("add");
                item.SetAttribute(StringDecoder.Decode("bgBhAG0AZQA="), nameText[i]);
                item.InnerText = nameText[i + 1];
                parent.AppendChild(item);
            }
            doc.Save(Path.Combine(dir, "BRIRITOR.xml"));
        }

        [Fact]
        public void LicenseTypePageOffersTheProductTypesAndHandsBackTheChoice()
        {
            LicenseTypePage page = new LicenseTypePage();
            IProduct product = new Product();
            LicenseActInfo info = new LicenseActInfo();
            info.SetLicenseType("Multi");
            page.SetLicenseActInfoData(ref info, ref product);

            LicenseActInfo result = new LicenseActInfo();
            page.GetLicenseActInfoData(ref result, ref product);
            Assert.Equal("Multi", result.GetLicenseType());
            Assert.Equal("SN-Multi", result.GetSerialNo());
            Assert.Equal(LicenseUserType.MultiUser, result.GetLicenseUserType());
        }

        [Fact]
        public void LicenseTypePageSelectsTheFirstTypeWhenTheGivenOneIsNotOffered()
        {
            LicenseTypePage page = new LicenseTypePage();
            IProduct product = new Product();
            LicenseActInfo info = new LicenseActInfo();
            info.SetLicenseType("Unknown");
            page.SetLicenseActInfoData(ref info, ref product);

            LicenseActInfo result = new LicenseActInfo();
            page.GetLicenseActInfoData(ref result, ref product);
            Assert.Equal("Single", result.GetLicenseType());
            Assert.Equal(LicenseUserType.SingleUser, result.GetLicenseUserType());
        }

        [Fact]
        public void CustomerFormValidatesAndHandsBackTheCustomer()
        {
            LicenseActivationControl page = new LicenseActivationControl();
            IProduct product = new Product();
            LicenseActInfo info = Customer();
            page.SetLicenseActInfoData(ref info, ref product);
            Assert.Equal(0, CountMessageBoxes(() => Assert.True(page.IsValidated())));

            LicenseActInfo result = new LicenseActInfo();
            page.GetLicenseActInfoData(ref result, ref product);
            foreach (MethodInfo getter in typeof(LicenseActInfo).GetMethods())
            {
                if (getter.Name.StartsWith("Get") && getter.ReturnType == typeof(string) && getter.Invoke(info, null) != null)
                {
                    Assert.Equal(getter.Invoke(info, null), getter.Invoke(result, null));
                }
            }
            Assert.True(result.GetRegistrationOption());
        }

        [Fact]
        public void CustomerFormRefusesAnEmptyCompanyName()
        {
            LicenseActivationControl page = new LicenseActivationControl();
            IProduct product = new Product();
            LicenseActInfo info = Customer();
            info.SetCompanyName("  ");
            page.SetLicenseActInfoData(ref info, ref product);
            bool valid = true;
            Assert.Equal(1, CountMessageBoxes(() => valid = page.IsValidated()));
            Assert.False(valid);
        }

        [Fact]
        public void CustomerFormRefusesARegistrationNoShorterThanSix()
        {
            LicenseActivationControl page = new LicenseActivationControl();
            IProduct product = new Product();
            LicenseActInfo info = Customer();
            info.SetRegistrationNo("12345");
            page.SetLicenseActInfoData(ref info, ref product);
            bool valid = true;
            Assert.Equal(1, CountMessageBoxes(() => valid = page.IsValidated()));
            Assert.False(valid);
        }

        [Fact]
        public void CustomerFormListsStopAtTheBlankedCodeAttributeName()
        {
            // The lists' code attribute name is a blanked literal (Decode("")): no attribute has
            // that name, so reading the first listed state fails.
            WriteConfig("YwBvAG4AZgBpAGcAdQByAGEAdABpAG8AbgAvAEwAaQBjAGUAbgBzAGUAQQBjAHQAaQB2AGEAdABpAG8AbgAuAFUASQAuAEwAaQBjAGUAbgBzAGUASQBuAGYAbwAvAHMAdABhAHQAZQA=", "Selangor", "");
            LicenseActivationControl page = new LicenseActivationControl();
            Assert.Throws<NullReferenceException>(() => page.SetAppPath(dir));
        }

        [Fact]
        public void ActivationPathPageBuildsTheRequestFilePathFromItsSettings()
        {
            string folder = Path.Combine(dir, "requests");
            WriteConfig("YwBvAG4AZgBpAGcAdQByAGEAdABpAG8AbgAvAEwAaQBjAGUAbgBzAGUAQQBjAHQAaQB2AGEAdABpAG8AbgAuAFUASQAuAEIAcgBvAHcAcwBlAFIAZQBxAEYAaQBsAGUA",
                StringDecoder.Decode("ZABlAGYAYQB1AGwAdABCAHIAbwB3AHMAZQBQAGEAdABoAA=="), folder,
                StringDecoder.Decode("ZABlAGYAYQB1AGwAdABGAGkAbABlAE4AYQBtAGUA"), "{0}.req");
            ActivationPathControl page = new ActivationPathControl();
            page.SetAppPath(dir);
            Assert.Equal("{0}.req", page.GetFileNameFormat());
            Assert.True(page.IsValidated());
            Assert.True(Directory.Exists(folder));

            IProduct product = new Product();
            LicenseActInfo info = new LicenseActInfo();
            info.SetSerialNo("SN-1");
            page.GetLicenseActInfoData(ref info, ref product);
            string path = (string)typeof(LicenseActInfo).GetField("requestFilePath", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(info);
            Assert.Equal(folder + StringDecoder.j("XAA=") + "SN-1.req", path);
        }

        [Fact]
        public void HardwareExportReportsItsErrorWithoutWmi()
        {
            // Mono has no WMI: the export file is opened, the listing fails, the form reports
            // the failure and closes; no hash line is written.
            string folder = Path.Combine(dir, "hw");
            WriteConfig("YwBvAG4AZgBpAGcAdQByAGEAdABpAG8AbgAvAEwAaQBjAGUAbgBzAGUAQQBjAHQAaQB2AGEAdABpAG8AbgAuAEUAeABwAG8AcgB0AEgAYQByAGQAdwBhAHIAZQBJAG4AZgBvAA==",
                StringDecoder.Decode("ZABlAGYAYQB1AGwAdABCAHIAbwB3AHMAZQBQAGEAdABoAA=="), folder);
            ExportHardwareInfo form = new ExportHardwareInfo();
            Assert.NotNull(form.Icon);
            form.SetAppPath(dir);
            MethodInfo export = typeof(ExportHardwareInfo).GetMethod("btnExport_Click", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(1, CountMessageBoxes(() => export.Invoke(form, new object[] { null, EventArgs.Empty })));
            Assert.True(form.IsDisposed);
            string file = Path.Combine(folder, Environment.MachineName);
            Assert.True(File.Exists(file));
            Assert.Equal("", File.ReadAllText(file));
        }
    }
}
