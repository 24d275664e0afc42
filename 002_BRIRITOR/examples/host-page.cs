// README example: hosts the customer page of the licence activation wizard (002) in a form, as
// the wizard host does: hands it a LicenseActInfo and an IProduct, asks IsValidated(), reads the
// data back. The pages are internal to BRIRITOR.dll, so they are reached by reflection.
// (Mono's csharp shell imports System and System.Collections.Generic itself.)
using System.Windows.Forms;
using BRIRITOR.License.LicenseActivation;

class ExampleProduct : IProduct
{
    public Dictionary<string, string> GetLicenseType(string code) { return new Dictionary<string, string> { { "S", "Single User" } }; }
    public LicenseUserType GetLicenseUserType(string licenseType) { return LicenseUserType.SingleUser; }
    public string GetSerialNo(string licenseType) { return "EX-0001"; }
    public bool SerialNoIsExist(string serialNo) { return serialNo == "EX-0001"; }
    public bool IsAccounting(string productCode) { return true; }
    public bool IsValidProduct(string productCode, string serialNo) { return serialNo == "EX-0001"; }
    public string GetProductTitle(string productCode) { return "Example Accounting"; }
    public string GetProductTitleBySerial(string productSerial) { return "Example Accounting"; }
    public List<string> GetMultiUserSerialNo(string productCode) { return new List<string>(); }
    public List<string> GetSingleUserSerialNo(string productCode) { return new List<string> { "EX-0001" }; }
    public string GetProductVersion() { return "1.0"; }
    public string GetMultiUserSerial(string singleUserSerialNo) { return ""; }
    public string GetPayRollLicenseType(string serialNo) { return ""; }
    public string GetPosLicenseType(string serialNo) { return ""; }
}

var info = new b.LicenseActInfo();
info.SetCompanyName("ACME TRADING"); info.SetRegistrationNo("123456-A");
info.SetAddress1("1 Main St"); info.SetAddress2("Block B"); info.SetAddress3("Level 3");
info.SetCity("Springfield"); info.SetPostCode("12345"); info.SetContactPerson("Jane Doe");
info.SetContactNo("(012) 34567890"); info.SetFax("(012) 34567891"); info.SetEmail("jane@example.com");
info.SetPurchaseFromPartner("Partner Co");
IProduct product = new ExampleProduct();

Type pageType = typeof(b.LicenseActInfo).Assembly.GetType("ActivationSettings.LicenseActivationControl");
UserControl page = (UserControl)Activator.CreateInstance(pageType, true);
Form form = new Form { Text = "Licence activation", ClientSize = page.Size };
form.Controls.Add(page);
form.Show();
object none = pageType.GetMethod("SetLicenseActInfoData").Invoke(page, new object[] { info, product });
bool validated = (bool)pageType.GetMethod("IsValidated").Invoke(page, null);
var back = new b.LicenseActInfo();
none = pageType.GetMethod("GetLicenseActInfoData").Invoke(page, new object[] { back, product });
Console.WriteLine("validated: " + validated);
Console.WriteLine("company: " + back.GetCompanyName() + " (" + back.GetRegistrationNo() + "), " + back.GetCity() + " " + back.GetPostCode());
Console.WriteLine("contact: " + back.GetContactPerson() + ", " + back.GetContactNo() + ", " + back.GetEmail());
form.Close();
