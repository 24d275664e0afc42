#pragma warning disable 1591

namespace BRIRITOR.AddOn.EllaTor.TalmeTo.EllaTorStatutoryService {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5420")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost:1748/StatutorySubmission")]
    public partial class UploadFormat {
        
        private string transactionIdetifierField;
        
        private string employeeNameField;
        
        private string employeeWagesField;
        
        private string employeeEpfNoField;
        
        private string employeeLhdnNoField;
        
        private string employeeWifeCodeField;
        
        private string employeePcbAmountField;
        
        private string employeeCp38AmountField;
        
        private string employeeStaffNoField;
        
        private string employeeInitialsField;
        
        private string employeeIdentityNoField;
        
        private string employerContributionField;
        
        private string employeeContributionField;
        
        /// <remarks/>
        public string TransactionIdetifier {
            get {
                return this.transactionIdetifierField;
            }
            set {
                this.transactionIdetifierField = value;
            }
        }
        
        /// <remarks/>
        public string EmployeeName {
            get {
                return this.employeeNameField;
            }
            set {
                this.employeeNameField = value;
            }
        }
        
        /// <remarks/>
        public string EmployeeWages {
            get {
                return this.employeeWagesField;
            }
            set {
                this.employeeWagesField = value;
            }
        }
        
        /// <remarks/>
        public string EmployeeEpfNo {
            get {
                return this.employeeEpfNoField;
            }
            set {
                this.employeeEpfNoField = value;
            }
        }
        
        /// <remarks/>
        public string EmployeeLhdnNo {
            get {
                return this.employeeLhdnNoField;
            }
            set {
                this.employeeLhdnNoField = value;
            }
        }
        
        /// <remarks/>
        public string EmployeeWifeCode {
            get {
                return this.employeeWifeCodeField;
            }
            set {
                this.employeeWifeCodeField = value;
            }
        }
        
        /// <remarks/>
        public string EmployeePcbAmount {
            get {
                return this.employeePcbAmountField;
            }
            set {
                this.employeePcbAmountField = value;
            }
        }
        
        /// <remarks/>
        public string EmployeeCp38Amount {
            get {
                return this.employeeCp38AmountField;
            }
            set {
                this.employeeCp38AmountField = value;
            }
        }
        
        /// <remarks/>
        public string EmployeeStaffNo {
            get {
                return this.employeeStaffNoField;
            }
            set {
                this.employeeStaffNoField = value;
            }
        }
        
        /// <remarks/>
        public string EmployeeInitials {
            get {
                return this.employeeInitialsField;
            }
            set {
                this.employeeInitialsField = value;
            }
        }
        
        /// <remarks/>
        public string EmployeeIdentityNo {
            get {
                return this.employeeIdentityNoField;
            }
            set {
                this.employeeIdentityNoField = value;
            }
        }
        
        /// <remarks/>
        public string EmployerContribution {
            get {
                return this.employerContributionField;
            }
            set {
                this.employerContributionField = value;
            }
        }
        
        /// <remarks/>
        public string EmployeeContribution {
            get {
                return this.employeeContributionField;
            }
            set {
                this.employeeContributionField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendEpfTransactionsToMPGCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendEpfTransactionsToMPGCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
        
        /// <remarks/>
        public string ErrorDetails {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[1]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendSocsoTransactionsToMPGCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendSocsoTransactionsToMPGCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
        
        /// <remarks/>
        public string ErrorDetails {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[1]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendLhdnTransactionsToMPGCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendLhdnTransactionsToMPGCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
        
        /// <remarks/>
        public string ErrorDetails {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[1]));
            }
        }
    }
}

#pragma warning restore 1591
