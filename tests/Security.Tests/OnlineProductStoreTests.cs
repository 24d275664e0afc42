using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using BRIRITOR.Common.OnlineProductStore.Common;
using BRIRITOR.Common.OnlineProductStore.PurchaseLicenseForm;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Starts the store stand-in (stubs/ProductStore), trusts its certificate in this process (the
    /// pages check it) and points this process's proxy setting at it.
    /// </summary>
    public sealed class ProductStoreFixture : IDisposable
    {
        private readonly Process _process;
        private readonly List<string> _output = new List<string>();
        private readonly RemoteCertificateValidationCallback _validation;

        public ProductStoreFixture()
        {
            string standIn = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/ProductStore/bin/Debug/net10.0"));
            _process = Process.Start(new ProcessStartInfo("dotnet", "\"" + Path.Combine(standIn, "ProductStore.dll") + "\" 0")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            int port = int.Parse(_process.StandardOutput.ReadLine().Split(' ')[1]);
            string standInCertificateHash = new X509Certificate2(Path.Combine(standIn, "ProductStore.crt")).GetCertHashString();
            RuntimeHelpers.RunClassConstructor(typeof(WebUtil).TypeHandle);
            _validation = ServicePointManager.ServerCertificateValidationCallback;
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                errors == SslPolicyErrors.None || certificate.GetCertHashString() == standInCertificateHash;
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
            ServicePointManager.ServerCertificateValidationCallback = _validation;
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

        /// <summary>
        /// Shows the dialog modally while a timer plays the user: each tick closes an open message
        /// box (keeping its text), or else, while no busy dialog is up, tries the next step, which
        /// returns false until it can act. Steps click through BeginInvoke, so the dialogs a click
        /// opens don't hold the timer.
        /// </summary>
        private static List<string> ShowPlayed(Form dialog, params Func<bool>[] steps)
        {
            List<string> messages = new List<string>();
            int next = 0;
            int deadline = Environment.TickCount + 60000;
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                    if (box != null)
                    {
                        messages.Add(GetMessage(box));
                        box.Close();
                    }
                    else if (!Application.OpenForms.OfType<BusyProcessingDialog>().Any() && next < steps.Length && steps[next]())
                    {
                        next++;
                    }
                    else if (Environment.TickCount > deadline)
                    {
                        dialog.Close();
                    }
                };
                timer.Start();
                dialog.ShowDialog();
            }
            return messages;
        }

        private static string GetMessage(Form messageBox)
        {
            FieldInfo field = messageBox.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            return field == null ? "" : (string)field.GetValue(messageBox);
        }

        private static bool Click(Form form, string button)
        {
            return Click((Button)form.Controls.Find(button, true).Single());
        }

        private static bool Click(Button button)
        {
            button.BeginInvoke((Action)(() => button.PerformClick()));
            return true;
        }

        private static PurchaseInfo Order(string quantity)
        {
            PurchaseInfo info = new PurchaseInfo();
            info.OrderParameters["product_code"] = "PAYROLL";
            info.OrderParameters["quantity"] = quantity;
            info.OrderParameters["unit_price"] = "150.50";
            return info;
        }

        [Fact]
        public void PurchaseDialogShowsTheSummaryComputedFromTheOrder()
        {
            PurchaseInfo info = Order("2");
            string cell = null;
            int entries = 0;
            using (PurchaseLicenseForm dialog = new PurchaseLicenseForm(info, PurchasePage.PurchaseSummary))
            {
                ShowPlayed(dialog, () =>
                {
                    if (dialog.CurrentPage == null || !dialog.EnableAcceptButton) return false;
                    Control panel = dialog.CurrentPage.Controls.Find("uxItemLayoutPanel", true).Single();
                    entries = panel.Controls.Count;
                    cell = ((TableLayoutPanel)panel.Controls[1]).GetControlFromPosition(3, 1).Text;
                    return Click(dialog, "uxCancel");
                });

                Assert.Equal(DialogResult.Cancel, dialog.DialogResult);
                Assert.Equal("Selection Summary", dialog.Title);
                Assert.Equal("&Accept", dialog.Controls.Find("uxAccept", true).Single().Text);
                Assert.True(dialog.ShowPrintButton);
            }
            Assert.Equal("MYR 301.00", info.PaymentAmountLabel);
            // The table's title, the table and the footer line.
            Assert.Equal(3, entries);
            Assert.Equal("MYR 301.00", cell);
        }

        [Fact]
        public void SummaryThatTheStoreRefusesKeepsAcceptDisabled()
        {
            using (PurchaseLicenseForm dialog = new PurchaseLicenseForm(Order("many"), PurchasePage.PurchaseSummary))
            {
                List<string> messages = ShowPlayed(dialog, () => dialog.CurrentPage != null && Click(dialog, "uxCancel"));

                Assert.False(dialog.EnableAcceptButton);
                Assert.Contains("needs product_code, quantity and unit_price", Assert.Single(messages));
            }
        }

        [Fact]
        public void PurchaseGoesThroughThePaymentConfirmationAndEndsInTheStoresDecline()
        {
            PurchaseInfo info = Order("2");
            info.CreditCardInfo = new CreditCardInfo { CardHolder = "ANN LEE", Number1 = "4111", Number2 = "1111", Number3 = "1111", Number4 = "1111", ExpMonth = "12", ExpYear = "30" };
            bool succeeded = false;
            info.PurchaseSuccessful += (sno, code) => succeeded = true;
            string cardShown = null, acceptLabel = null;
            using (PurchaseLicenseForm dialog = new PurchaseLicenseForm(info, PurchasePage.PurchaseSummary))
            {
                List<string> messages = ShowPlayed(dialog,
                    () => dialog.CurrentPage != null && dialog.EnableAcceptButton && Click(dialog, "uxAccept"),
                    () =>
                    {
                        // Accept on a chargeable summary answers OnlinePayment, which goes on to the confirmation.
                        if (dialog.Title != "Payment Confirmation") return false;
                        acceptLabel = dialog.Controls.Find("uxAccept", true).Single().Text;
                        cardShown = dialog.CurrentPage.Controls.Find("uxCreditCardNo", true).Single().Text;
                        return Click(dialog, "uxAccept");
                    });

                Assert.Equal(DialogResult.Abort, dialog.DialogResult);
                Assert.Contains("Payment declined: the order has not been paid.", Assert.Single(messages));
            }
            Assert.Equal("Confirm and Pay &Now", acceptLabel);
            Assert.Equal("4111-1111-1111-1111", cardShown);
            Assert.Contains("Payment declined", info.ErrorMessage);
            Assert.False(succeeded);
            Assert.Null(info.CreditCardInfo);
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

        private static T OpenForm<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
        }

        [Fact]
        public void NewCustomerFormRegistersACustomerAfterTheEmailIsConfirmed()
        {
            using (NewCustomerForm form = new NewCustomerForm("ann@example.com", false))
            {
                bool retried = false;
                List<string> messages = ShowPlayed(form,
                    () => { Fill(form); return Click(form, "uxOk"); },
                    () =>
                    {
                        // A wrong code is refused and the dialog stays open for another.
                        VerifyEmailDialog verify = OpenForm<VerifyEmailDialog>();
                        if (verify == null || _store.FindOutput("MAIL ann@example.com ") == null) return false;
                        verify.Controls.Find("uxCode", true).Single().Text = "000";
                        return Click((Button)verify.AcceptButton);
                    },
                    () =>
                    {
                        VerifyEmailDialog verify = OpenForm<VerifyEmailDialog>();
                        if (verify == null || verify.Controls.Find("uxCode", true).Single().Text != "000") return false;
                        verify.Controls.Find("uxCode", true).Single().Text = _store.FindOutput("MAIL ann@example.com ").Split(' ').Last();
                        retried = true;
                        return Click((Button)verify.AcceptButton);
                    });

                Assert.Contains("Invalid confirmation code.", Assert.Single(messages));
                Assert.True(retried);
                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.StartsWith("C", form.CustomerInfo.CompanyId);
                Assert.Equal("ann@example.com", form.CustomerInfo.Email);
                Assert.Equal("XuxCompanyName", form.CustomerInfo.Name);
            }
        }

        [Theory]
        [InlineData("ab@")]
        [InlineData("ann@example")]
        public void NewCustomerFormRefusesAMalformedEmailAndStaysOpen(string email)
        {
            using (NewCustomerForm form = new NewCustomerForm(email, false))
            {
                string typed = null;
                List<string> messages = ShowPlayed(form,
                    () => { Fill(form); return Click(form, "uxOk"); },
                    () =>
                    {
                        typed = form.Controls.Find("uxCompanyName", true).Single().Text;
                        return Click(form, "uxCancel");
                    });

                Assert.Contains(messages, m => m.Contains("incorrect email format"));
                Assert.Equal("XuxCompanyName", typed);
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
