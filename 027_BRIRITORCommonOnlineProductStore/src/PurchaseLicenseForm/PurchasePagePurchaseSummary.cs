/*
 * Wizard page that fetches a purchase summary from the server, shows it, and on accept either
 * moves to online payment or submits an order that needs no payment. On activation that is not a
 * return from a later page, PreparePurchaseSummary runs PreparePurchaseSummaryOp on a
 * BusyProcessingDialog worker; that op stores the payment amount label and summary in PurchaseInfo
 * and builds the controls through BuildSummaryContent, which marshals itself to the UI thread. The
 * payment amount label then picks the path: empty gives a "Get It Now" button and a direct submit
 * via SubmitRequestToServerOp, non-empty leads to the online payment page.
 */
using System;
using System.Windows.Forms;

using BRIRITOR.Common.OnlineProductStore.Common;

namespace BRIRITOR.Common.OnlineProductStore.PurchaseLicenseForm
{
	internal partial class PurchasePagePurchaseSummary : PurchasePageBase
	{
		public PurchasePagePurchaseSummary(IPurchaseFormControl purchaseFormControl)
			: base(purchaseFormControl)
		{
			InitializeComponent();

			Title = "Selection Summary";
			PageType = PurchasePageType.NormalPage;
			// Stays disabled until PreparePurchaseSummary succeeds.
			EnableAcceptButton = false;
			ShowPrintButton = true;
		}

		public override void OnActivate(bool backFromNextPage)
		{
			base.OnActivate(backFromNextPage);

			// Coming back from a later page keeps the existing summary and button label rather
			// than querying the server again.
			if (backFromNextPage == false)
			{
				PreparePurchaseSummary();

				if (String.IsNullOrEmpty(PurchaseInfo.PaymentAmountLabel))
				{
					// The ampersand makes N the keyboard mnemonic of the button.
					AcceptButtonLabel = "Get It &Now"; 
				}
				else
				{
					AcceptButtonLabel = null;
				}
			}
		}

		public override PurchasePage OnAccept()
		{
			// With a payment amount, nothing is sent here and the wizard moves to the payment
			// page.
			if (String.IsNullOrEmpty(PurchaseInfo.PaymentAmountLabel) == false)
			{
				return PurchasePage.OnlinePayment;
			}

			try
			{
				// Run blocks until the worker finishes; an error in the request is rethrown as
				// ExecutionThreadException and caught below.
				BusyProcessingDialog.Run(this,
					"Submitting request to server...",
					"Submitting Request",
					new BusyProcessingDialog.ThreadFunction(SubmitRequestToServerOp));

				// Reached only when the submission did not throw.
				PurchaseInfo.TriggerSuccessfulEvent();
			}
			catch (Exception exception)
			{
				// The caught exception's message is recorded before moving to the Failed page.
				PurchaseInfo.ErrorMessage = exception.Message;
				return PurchasePage.Failed;
			}

			return PurchasePage.Success;
		}

		private void SubmitRequestToServerOp(object[] args)
		{
			// Runs on the worker thread; the parsed server reply supplies the serial number,
			// activation code and summary stored in PurchaseInfo.
			SubmitOrderServerResult serverResult = new SubmitOrderServerResult(WebUtil.PostData("https://license.store.example/storeapi/payment_without_payment.php", PurchaseInfo.GetSubmitParameters()));

            PurchaseInfo.ProductSno = serverResult.ProductSno;
            PurchaseInfo.ActivationCode = serverResult.ActivationCode;
			PurchaseInfo.PurchaseSummary = serverResult.GroupedTableInfo;
		}

		/// <summary>
		/// Adds the page title and payment amount, both read from the same JSON object the base
		/// result parses.
		/// </summary>
		private class PurchaseSummaryServerResult : GroupedTableInfoServerResult
		{
			private string _pageTitle;

			public string PageTitle
			{
				get 
				{ 
					return _pageTitle; 
				}
			}

			private string _paymentAmountLabel;

			public string PaymentAmountLabel
			{
				get 
				{ 
					return _paymentAmountLabel; 
				}
			}

			public PurchaseSummaryServerResult(string serverResult)
				: base(serverResult)
			{
				_pageTitle = WebUtil.GetNullableJsonElement<string>(JsonObj, "page_title", false);
				_paymentAmountLabel = WebUtil.GetNullableJsonElement<string>(JsonObj, "payment_amount", false);
			}
		}

		private void PreparePurchaseSummary()
		{
			// Cleared before the request, so a failed fetch leaves the panel empty.
			uxItemLayoutPanel.Controls.Clear();

			try
			{
				BusyProcessingDialog.Run(this,
					"Getting purchase summary details from server...",
					"Getting Summary Details",
					new BusyProcessingDialog.ThreadFunction(PreparePurchaseSummaryOp));

				EnableAcceptButton = true;
			}
			catch (Exception exception)
			{
				// On failure the message is shown and accept stays disabled, keeping the user on
				// this page.
				MessageBox.Show(this, exception.Message);
				EnableAcceptButton = false;
			}
		}

		private void PreparePurchaseSummaryOp(object[] args)
		{
			PurchaseSummaryServerResult serverResult = new PurchaseSummaryServerResult(WebUtil.PostData("https://license.store.example/storeapi/payment_calculate_summary.php", PurchaseInfo.GetSubmitParameters()));

			PurchaseInfo.PaymentAmountLabel = serverResult.PaymentAmountLabel;
			PurchaseInfo.PurchaseSummary = serverResult.GroupedTableInfo;

			// A missing or empty title from the server keeps "Selection Summary".
			if (String.IsNullOrEmpty(serverResult.PageTitle) == false)
			{
				Title = serverResult.PageTitle;
			}
			
			BuildSummaryContent(serverResult.GroupedTableInfo);
		}

		private delegate void BuildSummaryContentDelegate(GroupedTableInfo purchaseSummary);
		private void BuildSummaryContent(GroupedTableInfo purchaseSummary)
		{
			// Called from the worker thread, so it re-invokes itself on the UI thread with the
			// same summary and returns, making the body run once on the UI thread.
			if (InvokeRequired)
			{
				Invoke(new BuildSummaryContentDelegate(BuildSummaryContent), new object[] { purchaseSummary });
				return;
			}

			uxItemLayoutPanel.SuspendLayout();

			foreach (TableGroup tableGroup in purchaseSummary.TableGroupList)
			{
				uxItemLayoutPanel.Controls.AddRange(tableGroup.CreateControlEntries());
			}

			foreach (FooterLine footerLine in purchaseSummary.FooterLineList)
			{
				uxItemLayoutPanel.Controls.Add(footerLine.CreateControlEntry());
			}

			uxItemLayoutPanel.ResumeLayout();
		}
	}
}
