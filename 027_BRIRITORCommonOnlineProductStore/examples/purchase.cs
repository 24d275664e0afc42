// Starts a purchase as a host program does: the purchase dialog on the summary of an order, against
// the store stand-in whose proxy port is in the environment variable STORE_PORT.
using System.Net;
using System.Windows.Forms;
using BRIRITOR.Common.OnlineProductStore.PurchaseLicenseForm;

WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Environment.GetEnvironmentVariable("STORE_PORT"), true);
var info = new PurchaseInfo();
info.OrderParameters["product_code"] = "PAYROLL";
info.OrderParameters["quantity"] = "3";
info.OrderParameters["unit_price"] = "99.90";
// The card, which the online payment page (not in the project) would take from the user.
info.CreditCardInfo = new CreditCardInfo { CardHolder = "ANN LEE", Number1 = "4111", Number2 = "1111", Number3 = "1111", Number4 = "1111", ExpMonth = "12", ExpYear = "30" };
info.PurchaseSuccessful += (sno, code) => Console.WriteLine("Bought: serial number {0}, activation code {1}", sno, code);
DialogResult result = new PurchaseLicenseForm(info, PurchasePage.PurchaseSummary).ShowDialog();
Console.WriteLine("{0}: {1}", result, info.ErrorMessage);
