using System.Collections.Specialized;
using BRIRITOR.Common.OnlineProductStore.Common;

namespace BRIRITOR.Common.OnlineProductStore.PurchaseLicenseForm
{
    /// <summary>
    /// The order the purchase pages share: the fields the host collected, what the store answered,
    /// and the outcome.
    /// </summary>
    public class PurchaseInfo
    {
        private NameValueCollection _orderParameters = new NameValueCollection();

        public event PurchaseSuccessfulDelegate PurchaseSuccessful;

        /// <summary>
        /// Order fields posted with every store request.
        /// </summary>
        public NameValueCollection OrderParameters { get { return _orderParameters; } }

        public string PaymentAmountLabel { get; set; }
        public GroupedTableInfo ExtraInfo { get; set; }
        public GroupedTableInfo PurchaseSummary { get; set; }
        public CreditCardInfo CreditCardInfo { get; set; }
        public string ProductSno { get; set; }
        public string ActivationCode { get; set; }
        public string ErrorMessage { get; set; }

        public NameValueCollection GetSubmitParameters()
        {
            NameValueCollection param = WebUtil.CreatePostParam();
            param.Add(_orderParameters);
            return param;
        }

        public void TriggerSuccessfulEvent()
        {
            if (PurchaseSuccessful != null)
                PurchaseSuccessful(ProductSno, ActivationCode);
        }
    }
}
