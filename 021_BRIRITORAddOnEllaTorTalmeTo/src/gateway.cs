using System;
using System.Linq;
using System.Runtime.InteropServices;
using BRIRITOR.AddOn.EllaTor.TalmeTo.EllaTorStatutoryService;


namespace BRIRITOR.AddOn.EllaTor.TalmeTo
{
    #region Enum
    /**
     * File Type Enumeration
     * Indicated Bank File, LHDN, EPF, and SOCSO
     */
    public enum EllaTorFileType
    {
        /// <summary>
        /// Values are explicit and start at 1, so none equals 0 and default(EllaTorFileType)
        /// matches no member. Keep the existing numbers if members are added or reordered.
        /// </summary>
        MULTIPLE_BANK=1,
        LHDN_FILE=2,
        EPF_FILE=3,
        SOCSO_FILE=4
    };
    #endregion

    #region GatewayMgr_Interface
    /*********************************
     * Interface class implementation*
     ********************************/

    /**
     * GatewayMgr_Interface class implementation
     * There are several methods defined in this interface class
     * 
     * GetTransactionStatus - A public method to check upload file status
     * IniEllaTorService - A public method to initialize a new single payment
     * Send - A public method to send the initialized data
     * 
     * AddMultipleBankPayment - A public method to add payments to the batch (multiple bank payments)
     * 
     * There are several methods defined in this interface class
     * Statutory Service
     * Statutory Payment <--> EPF, SOCSO, LHDN
     * 
     * StatutoryEpfInit - Initialize EPF Statutory Data
     * StatutoryEpfSend - Send EPF Statutory Data to the gateway service
     * StatutoryEpfAddRecord - Add EPF Statutory Record into data packet
     * 
     * StatutorySocsoInit - Initialize SOCSO Statutory Data
     * StatutorySocsoSend - Send SOCSO Statutory Data to the gateway service
     * StatutorySocsoAddRecord - Add SOCSO Statutory Record into data packet
     * 
     * StatutoryLhdnInit - Initialize LHDN Statutory Data
     * StatutoryLhdnSend - Send LHDN Statutory Data to the gateway service
     * StatutoryLhdnAddRecord - Add LHDN Statutory Record into data packet
     * 
     * This interface is the exposed interface to VB.net or other COM objects
     */
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("0A3840F2-685F-4e2a-869F-1473332775CD")]
    public interface GatewayMgr_Interface
    {
        // Webservice Methods
        [DispId(1)]
        EllaTorReturn GetTransactionStatus(String FileReferenceID, String RecordRefID,
            String OrganisationID, String UserID, String Password);

        /// <summary>
        /// IDispatch clients bind to these DispIds by number, so keep each one fixed and never
        /// reuse one for another method. FileType is a String here, not EllaTorFileType, so this
        /// signature does not limit it to the enum members.
        /// </summary>
        [DispId(2)]
        bool IniEllaTorService(String FileType, String PaymentDate, String OrganisationID,
            String EmployerBankAc, String ID, String Password);

        /// <summary>
        /// Takes no arguments, so anything it sends has to be set on the same instance beforehand.
        /// </summary>
        [DispId(3)]
        EllaTorReturn Send();

        // Bank Payment Transactions
        [DispId(4)]
        bool AddMultipleBankPayment(String EmployeeName, String Amount, String PayFromBankAccount,
            String PayFromBankCode, String PayFromCustomerID, String PayToBankAccount,
            String PayToBankCode, String PayToCustomerID, String Description,
            String OrganizationCode, String TransactionIdentifier);

        // Statutory Service
        // Statutory Payment <--> EPF, SOCSO, LHDN

        // EPF
        [DispId(5)]
        bool StatutoryEpfInit(String paymentDate, String organisationID, String userId, String password,
            String employerEpfNo, String contributionMonth, String contributionYear);

        /// <summary>
        /// Returns EllaTorStatutoryReturn, not the EllaTorReturn that Send gives, so statutory and
        /// bank results are read through different types.
        /// </summary>
        [DispId(6)]
        EllaTorStatutoryReturn StatutoryEpfSend();

        [DispId(7)]
        bool StatutoryEpfAddRecord(String employeeName, String employeeInitials, String employeeIdentityNo,
            String employeeEpfNo, String employeeContributionWithDecimal, String employerContributionWithDecimal,
            String employeeStaffNo, String employeeWages, String transactionIdentifier);

        // SOCSO
        [DispId(8)]
        bool StatutorySocsoInit(String paymentDate, String organisationID, String userId, String password,
            String employerSocsoNo, String contributionMonth, String contributionYear);

        [DispId(9)]
        EllaTorStatutoryReturn StatutorySocsoSend();

        /// <summary>
        /// Takes fewer fields than the EPF record: no initials, EPF number, staff number or wages
        /// are passed for SOCSO.
        /// </summary>
        [DispId(10)]
        bool StatutorySocsoAddRecord(String employeeName, String employeeIdentityNo,
            String employeeContributionWithDecimal, String employerContributionWithDecimal,
            String transactionIdentifier);

        // LHDN
        [DispId(11)]
        bool StatutoryLhdnInit(String paymentDate, String organisationID, String userId, String password,
            String employerLhdnNo, String deductionMonth, String deductionYear);

        [DispId(12)]
        EllaTorStatutoryReturn StatutoryLhdnSend();

        /// <summary>
        /// Only the LHDN record carries PCB, CP38 and wife code values, and it has no contribution
        /// amounts.
        /// </summary>
        [DispId(13)]
        bool StatutoryLhdnAddRecord(String employeeName, String employeeIdentityNo, String employeeLhdnNo,
            String employeePcbAmount, String employeeCp38Amount, String employeeWifeCode, String employeeStaffNo,
            String transactionIdentifier);
    }
    #endregion

    #region EllaTorReturn COM Interface
    /**
     * Gateway File Send Back Interface
     * 
     * All status returned from the transaction will be collected and indicating
     * in this COM interface.
     * 
     * GetFileStatus();
     * GetErrorMessage();
     * GetRecordStatus();
     * GetStatusCode();
     */
    [Guid("7526E9CA-2FE0-4614-8BD1-174E187AD09B")]
    public interface EllaTorReturn_Interface
    {
        /// <summary>
        /// This interface sets no InterfaceType, so COM interop exposes it as dual. The DispIds
        /// still fix the numbers that late-bound callers use.
        /// </summary>
        [DispId(1)]
        string GetFileStatus();

        [DispId(2)]
        string GetErrorMessage();

        [DispId(3)]
        string GetRecordStatus();

        [DispId(4)]
        string GetStatusCode();
    }
    #endregion
}
