/*
 * Holds a customer's company id, email and name, read once from a JSON object's "company_id",
 * "email" and "name" members through WebUtil.GetJsonElement, and exposes them as read-only
 * properties.
 */
using Jayrock.Json;
using BRIRITOR.Common.OnlineProductStore.Common;

namespace BRIRITOR.Common.OnlineProductStore.PurchaseLicenseForm
{
    public class CustomerInfo
    {
        private string _companyId;
        private string _email;
        private string _name;

        public string CompanyId
        {
            get { return _companyId; }
        }

        public string Email
        {
            get { return _email; }
        }

        public string Name
        {
            get { return _name; }
        }


        /// <summary>
        /// Each field is set only here, so the values cannot change after construction.
        /// </summary>
        public CustomerInfo(JsonObject jsonObj)
        {
            _companyId = WebUtil.GetJsonElement<string>(jsonObj, "company_id");
            _email = WebUtil.GetJsonElement<string>(jsonObj, "email");
            _name = WebUtil.GetJsonElement<string>(jsonObj, "name");
        }
    }
}
