using System.Collections.Specialized;
using BRIRITOR.Common.OnlineProductStore.Common;

namespace BRIRITOR.Common.OnlineProductStore.PurchaseLicenseForm
{
    /// <summary>
    /// Card details entered for an online payment; cleared once the payment is submitted.
    /// </summary>
    public class CreditCardInfo
    {
        public string CardHolder { get; set; }
        public string Number1 { get; set; }
        public string Number2 { get; set; }
        public string Number3 { get; set; }
        public string Number4 { get; set; }
        public string ExpMonth { get; set; }
        public string ExpYear { get; set; }

        public void Clear()
        {
            CardHolder = Number1 = Number2 = Number3 = Number4 = ExpMonth = ExpYear = null;
        }
    }

    public static class PaymentTransaction
    {
        /// <summary>
        /// Posts the order with the card details to the store; a declined payment throws with the
        /// store's message.
        /// </summary>
        public static SubmitOrderServerResult SubmitPayment(PurchaseInfo purchaseInfo)
        {
            NameValueCollection param = purchaseInfo.GetSubmitParameters();
            CreditCardInfo card = purchaseInfo.CreditCardInfo;
            param["card_holder"] = card.CardHolder;
            param["card_no"] = card.Number1 + card.Number2 + card.Number3 + card.Number4;
            param["card_exp_month"] = card.ExpMonth;
            param["card_exp_year"] = card.ExpYear;
            return new SubmitOrderServerResult(WebUtil.PostData("https://license.store.example/storeapi/payment_with_payment.php", param));
        }
    }
}
