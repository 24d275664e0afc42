namespace BRIRITOR.AddOn.EllaTor.TalmeTo
{
    /// <summary>
    /// SalaryInfo Class for Text Structure of Salary Payment
    /// </summary>
    public class SalaryInfo
    { 
        /// <summary>
        /// Label for this file type. It is static and writable, so changing it affects all users.
        /// Every field below is a plain string: amounts, account numbers and codes keep the
        /// caller's exact formatting and are not validated here.
        /// </summary>
        public static string ELLATOR_FILETYPE = "Multiple Bank";

        /// <summary>
        /// EmployeeName of the staff
        /// </summary>
        public string EmployeeName { get; set; }

        /// <summary>
        /// Salary Amount
        /// </summary>
        public string Amount { get; set; }

        /// <summary>
        /// Credit bank Account Number
        /// </summary>
        public string CreditBankAccount { get; set; }

        /// <summary>
        /// Credit Bank code
        /// </summary>
        public string CreditBankCode { get; set; }

        /// <summary>
        /// Credit Customer ID for Maybank
        /// </summary>
        public string CreditCustomerID { get; set; }

        /// <summary>
        /// Debit Bank Account Number
        /// </summary>
        public string DebitBankAccount { get; set; }

        /// <summary>
        /// Debit Bank Code
        /// </summary>
        public string DebitBankCode { get; set; }

        /// <summary>
        /// Debit Customer ID for Maybank. 
        /// </summary>
        public string DebitCustomerID { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Organization Code
        /// </summary>
        public string OrganizationCode { get; set; }

        /// <summary>
        /// Transaction Identifier
        /// </summary>
        public string TransactionIdetifier { get; set; }
    }
}
