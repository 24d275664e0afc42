/*
 * A payment confirmation page in a purchase wizard. When activated, it shows the stored card
 * holder, number and expiry, and rebuilds a list of purchase lines from the summary. Accepting
 * submits the order through a busy dialog, then moves to the success or failed page. On either
 * outcome it wipes the card details from the labels and from the shared purchase info.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Jayrock.Json;

using BRIRITOR.Common.OnlineProductStore.Common;

namespace BRIRITOR.Common.OnlineProductStore.PurchaseLicenseForm
{
  internal class PurchasePagePaymentConfirmation : PurchasePageBase
  {
    private System.ComponentModel.IContainer components;
    private GroupBox uxCreditCardInfo;
    private Label label6;
    private Label label4;
    private Label label1;
    private Label uxCreditCardNo;
    private Label uxCardExp;
    private GroupBox uxPurchaseDetails;
    private FilledFlowLayoutPanel uxItemLayoutPanel;
    private Label uxCardHolderName;
    private Label label11;

    public PurchasePagePaymentConfirmation(IPurchaseFormControl purchaseFormControl)
      : base(purchaseFormControl)
    {
      InitializeComponent();
      this.AcceptButtonLabel = "Confirm and Pay &Now";
      this.Title = "Payment Confirmation";
      this.PageType = PurchasePageType.IntermediatePage;
      this.EnableAcceptButton = true;
    }

    /// <summary>
    /// If card info is missing, it shows a message and disables Accept, but the summary list is
    /// still rebuilt. So PurchaseSummary must be non-null even then.
    /// </summary>
    public override void OnActivate(bool backFromNextPage)
    {
      base.OnActivate(backFromNextPage);

      if (this.PurchaseInfo.CreditCardInfo != null)
      {
        uxCardHolderName.Text = this.PurchaseInfo.CreditCardInfo.CardHolder;
        // The four number parts are joined with dashes, so parts 1111, 2222, 3333, 4444 display as
        // "1111-2222-3333-4444".
        uxCreditCardNo.Text = string.Format("{0}-{1}-{2}-{3}",
            this.PurchaseInfo.CreditCardInfo.Number1,
            this.PurchaseInfo.CreditCardInfo.Number2,
            this.PurchaseInfo.CreditCardInfo.Number3,
            this.PurchaseInfo.CreditCardInfo.Number4);
        uxCardExp.Text = string.Format("{0}/{1}",
            this.PurchaseInfo.CreditCardInfo.ExpMonth,
            this.PurchaseInfo.CreditCardInfo.ExpYear);

        EnableAcceptButton = true;
      }
      else
      {
        MessageBox.Show("Missing credit card info!");
        EnableAcceptButton = false;
      }

      // Layout is suspended while the old entries are cleared and new ones added, so the panel
      // reflows once. Table groups come first, then footer lines.
      uxItemLayoutPanel.SuspendLayout();

      uxItemLayoutPanel.Controls.Clear();

      foreach(var group in PurchaseInfo.PurchaseSummary.TableGroupList)
      {
        uxItemLayoutPanel.Controls.AddRange(group.CreateControlEntries());
      }

      foreach (var footer in PurchaseInfo.PurchaseSummary.FooterLineList)
      {
        uxItemLayoutPanel.Controls.Add(footer.CreateControlEntry());
      }
      uxItemLayoutPanel.ResumeLayout();
    }

    /// <summary>
    /// Any exception from the submit call becomes ErrorMessage and leads to Failed. The finally
    /// block then sets CreditCardInfo to null, so reactivating this page reports missing card info.
    /// </summary>
    public override PurchasePage OnAccept()
    {
      try
      {
        BusyProcessingDialog.Run(this, "Submitting purchase order to server...", "Submitting Purchase Order",
            SubmitPurchaseOrder);
        PurchaseInfo.TriggerSuccessfulEvent();
        return PurchasePage.Success;
      }
      catch(Exception ex)
      {
        PurchaseInfo.ErrorMessage = ex.Message;
        return PurchasePage.Failed;
      }
      finally
      {
        ClearCreditCardInfo();
        PurchaseInfo.CreditCardInfo.Clear();
        PurchaseInfo.CreditCardInfo = null;
      }
    }

    /// <summary>
    /// The args are ignored. The server's grouped table replaces the PurchaseSummary that
    /// OnActivate displayed.
    /// </summary>
    private void SubmitPurchaseOrder(params object[] args)
    {
      var serverInfo = PaymentTransaction.SubmitPayment(PurchaseInfo);
      PurchaseInfo.ProductSno = serverInfo.ProductSno;
      PurchaseInfo.ActivationCode = serverInfo.ActivationCode;
      PurchaseInfo.PurchaseSummary = serverInfo.GroupedTableInfo;
    }

    /// <summary>
    /// Only the number and expiry labels are blanked; the holder name label keeps its text.
    /// </summary>
    private void ClearCreditCardInfo()
    {
      uxCreditCardNo.Text = default(string);
      uxCardExp.Text = default(string);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.uxCreditCardInfo = new GroupBox();
      this.label11 = new Label();
      this.uxCardExp = new Label();
      this.uxCardHolderName = new Label();
      this.uxCreditCardNo = new Label();
      this.label6 = new Label();
      this.label4 = new Label();
      this.label1 = new Label();
      this.uxPurchaseDetails = new GroupBox();
      this.uxItemLayoutPanel = new FilledFlowLayoutPanel();
      this.uxCreditCardInfo.SuspendLayout();
      this.uxPurchaseDetails.SuspendLayout();
      this.SuspendLayout();
      //
      // uxCreditCardInfo
      //
      this.uxCreditCardInfo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.uxCreditCardInfo.Controls.Add(this.label11);
      this.uxCreditCardInfo.Controls.Add(this.uxCardExp);
      this.uxCreditCardInfo.Controls.Add(this.uxCardHolderName);
      this.uxCreditCardInfo.Controls.Add(this.uxCreditCardNo);
      this.uxCreditCardInfo.Controls.Add(this.label6);
      this.uxCreditCardInfo.Controls.Add(this.label4);
      this.uxCreditCardInfo.Controls.Add(this.label1);
      this.uxCreditCardInfo.Location = new Point(13, 13);
      this.uxCreditCardInfo.Name = "uxCreditCardInfo";
      this.uxCreditCardInfo.Padding = new Padding(3, 8, 3, 3);
      this.uxCreditCardInfo.Size = new Size(444, 114);
      this.uxCreditCardInfo.TabIndex = 0;
      this.uxCreditCardInfo.TabStop = false;
      this.uxCreditCardInfo.Text = "Credit Card Info";
      //
      // label11
      //
      this.label11.Location = new Point(6, 28);
      this.label11.Name = "label11";
      this.label11.Size = new Size(99, 13);
      this.label11.TabIndex = 0;
      this.label11.Text = "Card Holder Name";
      //
      // uxCardExp
      //
      this.uxCardExp.BorderStyle = BorderStyle.Fixed3D;
      this.uxCardExp.Location = new Point(117, 76);
      this.uxCardExp.Margin = new Padding(3);
      this.uxCardExp.Name = "uxCardExp";
      this.uxCardExp.Size = new Size(60, 20);
      this.uxCardExp.TabIndex = 5;
      this.uxCardExp.TextAlign = ContentAlignment.MiddleCenter;
      //
      // uxCardHolderName
      //
      this.uxCardHolderName.BorderStyle = BorderStyle.Fixed3D;
      this.uxCardHolderName.Location = new Point(117, 24);
      this.uxCardHolderName.Margin = new Padding(3, 3, 0, 3);
      this.uxCardHolderName.Name = "uxCardHolderName";
      this.uxCardHolderName.Size = new Size(158, 20);
      this.uxCardHolderName.TabIndex = 1;
      this.uxCardHolderName.TextAlign = ContentAlignment.MiddleLeft;
      //
      // uxCreditCardNo
      //
      this.uxCreditCardNo.BorderStyle = BorderStyle.Fixed3D;
      this.uxCreditCardNo.Location = new Point(117, 50);
      this.uxCreditCardNo.Margin = new Padding(3, 3, 0, 3);
      this.uxCreditCardNo.Name = "uxCreditCardNo";
      this.uxCreditCardNo.Size = new Size(120, 20);
      this.uxCreditCardNo.TabIndex = 3;
      this.uxCreditCardNo.TextAlign = ContentAlignment.MiddleCenter;
      //
      // label6
      //
      this.label6.Location = new Point(183, 80);
      this.label6.Name = "label6";
      this.label6.Size = new Size(99, 13);
      this.label6.TabIndex = 6;
      this.label6.Text = "( Month / Year )";
      //
      // label4
      //
      this.label4.Location = new Point(6, 80);
      this.label4.Name = "label4";
      this.label4.Size = new Size(99, 13);
      this.label4.TabIndex = 4;
      this.label4.Text = "Card Expiry Date";
      //
      // label1
      //
      this.label1.Location = new Point(6, 54);
      this.label1.Name = "label1";
      this.label1.Size = new Size(99, 13);
      this.label1.TabIndex = 2;
      this.label1.Text = "Credit Card Number";
      //
      // uxPurchaseDetails
      //
      this.uxPurchaseDetails.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.uxPurchaseDetails.Controls.Add(this.uxItemLayoutPanel);
      this.uxPurchaseDetails.Location = new Point(13, 133);
      this.uxPurchaseDetails.Name = "uxPurchaseDetails";
      this.uxPurchaseDetails.Size = new Size(444, 194);
      this.uxPurchaseDetails.TabIndex = 1;
      this.uxPurchaseDetails.TabStop = false;
      this.uxPurchaseDetails.Text = "Purchase Details";
      //
      // uxItemLayoutPanel
      //
      this.uxItemLayoutPanel.AutoScroll = true;
      this.uxItemLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      this.uxItemLayoutPanel.Dock = DockStyle.Fill;
      this.uxItemLayoutPanel.FlowDirection = FlowDirection.TopDown;
      this.uxItemLayoutPanel.Location = new Point(3, 16);
      this.uxItemLayoutPanel.Name = "uxItemLayoutPanel";
      this.uxItemLayoutPanel.Size = new Size(438, 175);
      this.uxItemLayoutPanel.TabIndex = 0;
      this.uxItemLayoutPanel.WrapContents = false;
      //
      // PurchasePagePaymentConfirmation
      //
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.uxPurchaseDetails);
      this.Controls.Add(this.uxCreditCardInfo);
      this.MinimumSize = new Size(470, 340);
      this.Name = "PurchasePagePaymentConfirmation";
      this.Padding = new Padding(10);
      this.Size = new Size(470, 340);
      this.uxCreditCardInfo.ResumeLayout(false);
      this.uxPurchaseDetails.ResumeLayout(false);
      this.ResumeLayout(false);
    }
  }
}
