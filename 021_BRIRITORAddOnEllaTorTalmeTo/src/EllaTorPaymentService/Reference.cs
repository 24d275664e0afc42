#pragma warning disable 1591

namespace BRIRITOR.AddOn.EllaTor.TalmeTo.EllaTorPaymentService {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    /// <remarks>Proxy of the gateway's payment web service; its address is the ReqClientDataWsUrl setting.</remarks>
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="ReqClientDataWsSoap", Namespace="http://tempuri.org/")]
    public partial class ReqClientDataWs : SoapHttpClientProtocol {
        
        public ReqClientDataWs() {
            this.Url = global::BRIRITOR.AddOn.EllaTor.TalmeTo.Properties.Settings.Default.ReqClientDataWsUrl;
        }
        
        [SoapDocumentMethodAttribute("http://tempuri.org/SendPaymentDataToMPG", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int SendPaymentDataToMPG(UploadFormat[] uploadData, string fileType, string organisationID, string userID, string password, string paymentDate, ref string ErrorDetails) {
            object[] results = this.Invoke("SendPaymentDataToMPG", new object[] {
                        uploadData, fileType, organisationID, userID, password, paymentDate, ErrorDetails});
            ErrorDetails = ((string)(results[1]));
            return ((int)(results[0]));
        }
        
        [SoapDocumentMethodAttribute("http://tempuri.org/GetPaymentStatusFromMPG", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public UploadFormat[] GetPaymentStatusFromMPG(string fileType, string organisationID, string userID, string password, int referenceID, ref string fileStatus, ref string ErrorDetails) {
            object[] results = this.Invoke("GetPaymentStatusFromMPG", new object[] {
                        fileType, organisationID, userID, password, referenceID, fileStatus, ErrorDetails});
            fileStatus = ((string)(results[1]));
            ErrorDetails = ((string)(results[2]));
            return ((UploadFormat[])(results[0]));
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class UploadFormat {
        public string TransactionIdetifier { get; set; }
        public string EmployeeName { get; set; }
        public string Amount { get; set; }
        public string CreditBankAccount { get; set; }
        public string CreditBankCode { get; set; }
        public string CreditCustomerID { get; set; }
        public string DebitBankAccount { get; set; }
        public string DebitBankCode { get; set; }
        public string DebitCustomerID { get; set; }
        public string Description { get; set; }
        public string TransactionStatus { get; set; }
    }
}

#pragma warning restore 1591
