#pragma warning disable 1591

namespace BRIRITOR.AddOn.EllaTor.TalmeTo.EllaTorStatutoryService {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    /// <remarks>Proxy of the gateway's statutory web service; its address is the StatutorySubmissionUrl setting.</remarks>
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="StatutorySubmissionSoap", Namespace="http://localhost:1748/StatutorySubmission")]
    public partial class StatutorySubmission : SoapHttpClientProtocol {
        
        public StatutorySubmission() {
            this.Url = global::BRIRITOR.AddOn.EllaTor.TalmeTo.Properties.Settings.Default.StatutorySubmissionUrl;
        }
        
        [SoapDocumentMethodAttribute("http://localhost:1748/StatutorySubmission/SendEpfTransactionsToMPG", RequestNamespace="http://localhost:1748/StatutorySubmission", ResponseNamespace="http://localhost:1748/StatutorySubmission", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int SendEpfTransactionsToMPG(UploadFormat[] uploadData, string organisationID, string userID, string password, string paymentDate, string employerNo, string month, string year, ref string ErrorDetails) {
            object[] results = this.Invoke("SendEpfTransactionsToMPG", new object[] {
                        uploadData, organisationID, userID, password, paymentDate, employerNo, month, year, ErrorDetails});
            ErrorDetails = ((string)(results[1]));
            return ((int)(results[0]));
        }
        
        [SoapDocumentMethodAttribute("http://localhost:1748/StatutorySubmission/SendSocsoTransactionsToMPG", RequestNamespace="http://localhost:1748/StatutorySubmission", ResponseNamespace="http://localhost:1748/StatutorySubmission", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int SendSocsoTransactionsToMPG(UploadFormat[] uploadData, string organisationID, string userID, string password, string paymentDate, string employerNo, string month, string year, ref string ErrorDetails) {
            object[] results = this.Invoke("SendSocsoTransactionsToMPG", new object[] {
                        uploadData, organisationID, userID, password, paymentDate, employerNo, month, year, ErrorDetails});
            ErrorDetails = ((string)(results[1]));
            return ((int)(results[0]));
        }
        
        [SoapDocumentMethodAttribute("http://localhost:1748/StatutorySubmission/SendLhdnTransactionsToMPG", RequestNamespace="http://localhost:1748/StatutorySubmission", ResponseNamespace="http://localhost:1748/StatutorySubmission", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int SendLhdnTransactionsToMPG(UploadFormat[] uploadData, string organisationID, string userID, string password, string paymentDate, string employerNo, string month, string year, ref string ErrorDetails) {
            object[] results = this.Invoke("SendLhdnTransactionsToMPG", new object[] {
                        uploadData, organisationID, userID, password, paymentDate, employerNo, month, year, ErrorDetails});
            ErrorDetails = ((string)(results[1]));
            return ((int)(results[0]));
        }
    }
}

#pragma warning restore 1591
