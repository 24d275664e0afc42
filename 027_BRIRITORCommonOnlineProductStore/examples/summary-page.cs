// Hosts the store's purchase-summary page in a form, as the purchase wizard does, against the
// store stand-in whose proxy port is in the environment variable STORE_PORT.
using System;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using BRIRITOR.Common.OnlineProductStore.PurchaseLicenseForm;

class StoreHost : IPurchaseFormControl
{
    public PurchasePageBase CurrentPage { get; set; }
    public PurchaseInfo PurchaseInfo { get; } = new PurchaseInfo();
    public PurchasePageType PageType { get; set; }
    public string AcceptButtonLabel { get; set; }
    public bool EnableAcceptButton { get; set; }
    public bool ShowPrintButton { get; set; }
    public string Title { get; set; }
}

WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Environment.GetEnvironmentVariable("STORE_PORT"), true);
var host = new StoreHost();
host.PurchaseInfo.OrderParameters["product_code"] = "PAYROLL";
host.PurchaseInfo.OrderParameters["quantity"] = "3";
host.PurchaseInfo.OrderParameters["unit_price"] = "99.90";
var pageType = typeof(IPurchaseFormControl).Assembly.GetType("BRIRITOR.Common.OnlineProductStore.PurchaseLicenseForm.PurchasePagePurchaseSummary");
var page = (PurchasePageBase)Activator.CreateInstance(pageType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { host }, null);
var form = new Form { Width = 520, Height = 420 };
page.Dock = DockStyle.Fill;
form.Controls.Add(page);
form.Shown += (s, e) =>
{
    host.CurrentPage = page;
    page.OnActivate(false);
    form.Text = host.Title;
    Console.WriteLine("{0}: pay {1}, accept enabled {2}", host.Title, host.PurchaseInfo.PaymentAmountLabel, host.EnableAcceptButton);
    foreach (Control entry in page.Controls.Find("uxItemLayoutPanel", true)[0].Controls)
    {
        Console.Write(entry.Text);
        foreach (Control cell in entry.Controls) Console.Write(cell.Text + " | ");
        Console.WriteLine();
    }
    var timer = new Timer { Interval = 3000 };
    timer.Tick += (s2, e2) => form.Close();
    timer.Start();
};
Application.Run(form);
