using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using BRIRITOR.Common.OnlineProductStore.PurchaseLicenseForm;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Starts the store stand-in (stubs/ProductStore) and points this process's proxy setting at it.
    /// </summary>
    public sealed class ProductStoreFixture : IDisposable
    {
        private readonly Process _process;
        private readonly List<string> _output = new List<string>();

        public ProductStoreFixture()
        {
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
            _process = Process.Start(new ProcessStartInfo("dotnet", "\"" + Path.Combine(root, "stubs/ProductStore/bin/Debug/net10.0/ProductStore.dll") + "\" 0")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            int port = int.Parse(_process.StandardOutput.ReadLine().Split(' ')[1]);
            new System.Threading.Thread(() =>
            {
                string line;
                while ((line = _process.StandardOutput.ReadLine()) != null) { lock (_output) _output.Add(line); }
            }) { IsBackground = true }.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port, true);
        }

        public string FindOutput(string prefix)
        {
            lock (_output) { return _output.LastOrDefault(l => l.StartsWith(prefix)); }
        }

        public void Dispose()
        {
            _process.Kill();
            _process.Dispose();
        }
    }

    public class OnlineProductStoreTests : IClassFixture<ProductStoreFixture>
    {
        private readonly ProductStoreFixture _store;

        public OnlineProductStoreTests(ProductStoreFixture store)
        {
            _store = store;
        }

        private class Host : IPurchaseFormControl
        {
            public PurchasePageBase CurrentPage { get; set; }
            public PurchaseInfo PurchaseInfo { get; } = new PurchaseInfo();
            public PurchasePageType PageType { get; set; }
            public string AcceptButtonLabel { get; set; }
            public bool EnableAcceptButton { get; set; }
            public bool ShowPrintButton { get; set; }
            public string Title { get; set; }
        }

        private static Form Show(Control page)
        {
            Form form = new Form();
            page.Dock = DockStyle.Fill;
            form.Controls.Add(page);
            form.Show();
            return form;
        }

        /// <summary>
        /// Runs the action while a timer answers the modal dialogs it opens; returns the texts of
        /// the message boxes that the handler closed.
        /// </summary>
        private static List<string> RunAnswering(Action action, Func<Form, bool> answer = null)
        {
            List<string> messages = new List<string>();
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (form.GetType().Name == "MessageBoxForm")
                        {
                            messages.Add(string.Join(" ", form.Controls.Cast<Control>().Select(c => c.Text)) + GetMessage(form));
                            form.Close();
                        }
                        else if (answer != null && answer(form))
                        {
                            return;
                        }
                    }
                };
                timer.Start();
                action();
            }
            return messages;
        }

        private static string GetMessage(Form messageBox)
        {
            FieldInfo field = messageBox.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            return field == null ? "" : (string)field.GetValue(messageBox);
        }

        private static Host OrderHost(string quantity)
        {
            Host host = new Host();
            host.PurchaseInfo.OrderParameters["product_code"] = "PAYROLL";
            host.PurchaseInfo.OrderParameters["quantity"] = quantity;
            host.PurchaseInfo.OrderParameters["unit_price"] = "150.50";
            return host;
        }

        [Fact]
        public void SummaryPageBuildsItsTableFromTheStoreAnswer()
        {
            Host host = OrderHost("2");
            PurchasePagePurchaseSummary page = new PurchasePagePurchaseSummary(host);
            using (Form form = Show(page))
            {
                page.OnActivate(false);

                Assert.True(host.EnableAcceptButton);
                Assert.Null(host.AcceptButtonLabel);
                Assert.Equal("MYR 301.00", host.PurchaseInfo.PaymentAmountLabel);
                Control panel = page.Controls.Find("uxItemLayoutPanel", true).Single();
                // The table's title, the table and the footer line.
                Assert.Equal(3, panel.Controls.Count);
                TableLayoutPanel table = (TableLayoutPanel)panel.Controls[1];
                Assert.Equal("MYR 301.00", table.GetControlFromPosition(3, 1).Text);
                Assert.Equal(PurchasePage.OnlinePayment, page.OnAccept());
            }
        }

        [Fact]
        public void SummaryPageThatTheStoreRefusesKeepsAcceptDisabled()
        {
            Host host = OrderHost("many");
            PurchasePagePurchaseSummary page = new PurchasePagePurchaseSummary(host);
            using (Form form = Show(page))
            {
                List<string> messages = RunAnswering(() => page.OnActivate(false));

                Assert.False(host.EnableAcceptButton);
                Assert.Contains(messages, m => m.Contains("needs product_code, quantity and unit_price"));
            }
        }

        [Fact]
        public void PaymentIsDeclinedAndThePageSaysSo()
        {
            Host host = OrderHost("2");
            PurchaseInfo info = host.PurchaseInfo;
            info.PurchaseSummary = new GroupedTableInfo((Jayrock.Json.JsonObject)Jayrock.Json.Conversion.JsonConvert.Import("{\"table_groups\":[]}"));
            info.CreditCardInfo = new CreditCardInfo { CardHolder = "ANN LEE", Number1 = "4111", Number2 = "1111", Number3 = "1111", Number4 = "1111", ExpMonth = "12", ExpYear = "30" };
            bool succeeded = false;
            info.PurchaseSuccessful += (sno, code) => succeeded = true;
            PurchasePagePaymentConfirmation page = new PurchasePagePaymentConfirmation(host);
            using (Form form = Show(page))
            {
                page.OnActivate(false);
                Assert.Equal("4111-1111-1111-1111", page.Controls.Find("uxCreditCardNo", true).Single().Text);

                Assert.Equal(PurchasePage.Failed, page.OnAccept());

                Assert.Contains("Payment declined", info.ErrorMessage);
                Assert.False(succeeded);
                Assert.Null(info.CreditCardInfo);
                Assert.Equal("", page.Controls.Find("uxCreditCardNo", true).Single().Text ?? "");
            }
        }

        private static void Fill(NewCustomerForm form)
        {
            foreach (string name in new[] { "uxCompanyName", "uxCompanyRegNo", "uxCompanyAddress", "uxCompanyCity", "uxCompanyPostcode",
                "uxContactGivenName", "uxContactSurname", "uxContactTelNo", "uxContactMobileNo" })
            {
                form.Controls.Find(name, true).Single().Text = "X" + name;
            }
            foreach (string name in new[] { "uxCompanyState", "uxCompanyCountry", "uxContactSalutation" })
            {
                ((ComboBox)form.Controls.Find(name, true).Single()).SelectedIndex = 0;
            }
            form.Controls.Find("uxLoginPassword", true).Single().Text = "secret1";
            form.Controls.Find("uxLoginPwConfirm", true).Single().Text = "secret1";
        }

        [Fact]
        public void NewCustomerFormRegistersACustomerAfterTheEmailIsConfirmed()
        {
            using (NewCustomerForm form = new NewCustomerForm("ann@example.com", false))
            {
                form.Show();
                Fill(form);
                Button ok = (Button)form.Controls.Find("uxOk", true).Single();

                List<string> messages = RunAnswering(() => ok.PerformClick(), dialog =>
                {
                    string mail = _store.FindOutput("MAIL ann@example.com ");
                    if (!(dialog is VerifyEmailDialog) || mail == null) return false;
                    dialog.Controls.Find("uxCode", true).Single().Text = mail.Split(' ').Last();
                    ((Button)dialog.AcceptButton).PerformClick();
                    return true;
                });

                Assert.Empty(messages);
                Assert.NotNull(form.CustomerInfo);
                Assert.StartsWith("C", form.CustomerInfo.CompanyId);
                Assert.Equal("ann@example.com", form.CustomerInfo.Email);
                Assert.Equal("XuxCompanyName", form.CustomerInfo.Name);
            }
        }

        [Theory]
        [InlineData("ab@")]
        [InlineData("ann@example")]
        public void NewCustomerFormRefusesAMalformedEmail(string email)
        {
            using (NewCustomerForm form = new NewCustomerForm(email, false))
            {
                form.Show();
                Fill(form);
                Button ok = (Button)form.Controls.Find("uxOk", true).Single();

                List<string> messages = RunAnswering(() => ok.PerformClick());

                Assert.Contains(messages, m => m.Contains("incorrect email format"));
                Assert.Null(form.CustomerInfo);
                Assert.Null(_store.FindOutput("MAIL " + email + " "));
            }
        }

        /// <summary>
        /// Prints page after page onto a bitmap (no printer is installed here) until the printer
        /// says there are no more pages.
        /// </summary>
        private class BitmapPrinter : FormPrinter
        {
            public int PrintPages(Rectangle margins)
            {
                using (Bitmap bitmap = new Bitmap(margins.Right, margins.Bottom))
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    OnBeginPrint(new PrintEventArgs());
                    int pages = 0;
                    PrintPageEventArgs e;
                    do
                    {
                        e = new PrintPageEventArgs(g, margins, margins, null);
                        OnPrintPage(e);
                        pages++;
                    } while (e.HasMorePages && pages < 100);
                    return pages;
                }
            }
        }

        [Fact]
        public void FormPrinterPagesATallControl()
        {
            Panel tall = new Panel { Size = new Size(300, 2500) };
            for (int i = 0; i < 50; i++)
            {
                tall.Controls.Add(new Label { Text = "Line " + i, Location = new Point(0, i * 50), AutoSize = true });
            }
            BitmapPrinter printer = new BitmapPrinter { RootControl = tall };

            Assert.Equal(3, printer.PrintPages(new Rectangle(50, 50, 400, 1000)));
        }
    }
}
