/*
 * Builds batches of salary-payment or statutory (EPF, SOCSO, LHDN) records, encrypts every field,
 * submits each batch to a remote web service, and looks up the status of a submitted payment file.
 * A caller runs one init method first: it records the batch kind in _initType, replaces both
 * upload lists and stores the organisation ID, credentials and dates. The matching Add method
 * encrypts each field with the organisation ID as key and appends a record, and the matching Send
 * method encrypts the credentials and posts the whole list. Init, Add and Send share instance
 * state, so an init of another kind discards a batch in progress. Payment calls report string
 * file-status codes and statutory sends report numeric codes, and the service failures they catch
 * are turned into those codes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services.Protocols;
using BRIRITOR.AddOn.EllaTor.TalmeTo.EllaTorPaymentService;
using BRIRITOR.AddOn.EllaTor.TalmeTo.EllaTorStatutoryService;

namespace BRIRITOR.AddOn.EllaTor.TalmeTo
{
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("BRIRITOR.AddOn.EllaTor.TalmeTo.GatewayMgr")]
    [Guid("F1565119-0F23-4acb-A102-65E31AA05BBF")]
    public class GatewayMgr : GatewayMgr_Interface
    {
        #region Internal Data Declaration

        /// <summary>
        /// Exact text the services return for rejected credentials. Each Send and the status lookup
        /// compare against it with a case-sensitive Equals and turn a match into the "stop" code
        /// ("3", or LoginFailed for statutory sends).
        /// </summary>
        private const string INVALID_LOGIN_MSG = "Invalid Login Details";

        /// <summary>
        /// Kind of batch this instance is set up for. Every Add and Send method checks it first. A
        /// new instance holds None, so every Add and Send refuses until an init runs.
        /// </summary>
        private enum InitType
        {
            None,
            Payment,
            Epf,
            Socso,
            Lhdn
        }

        /// <summary>
        /// Values written to EllaTorStatutoryReturn.Result. The negative values are failures
        /// detected here. Any other value is whatever the statutory service returned, passed
        /// through unchanged.
        /// </summary>
        private enum StatutoryResult
        {
            Exception = -1,
            WebException = -2,
            LoginFailed = -3,
            NotInitialized = -4,
            EmptyList = -5,
            Success = 0
        }

        private InitType _initType;
        /// <summary>
        /// Both lists are null until the first init, which is harmless: with _initType still None,
        /// the Add and Send methods return before touching them.
        /// </summary>
        private List<EllaTorStatutoryService.UploadFormat> _statutoryUploadList;
        private List<EllaTorPaymentService.UploadFormat> _paymentUploadList;
        /// <summary>
        /// Used as the encryption key for every record field and credential, so it must be set
        /// before any Add call. GetIndividualStatus also overwrites it.
        /// </summary>
        private string _organizationID;
        private string _paymentDate;
        private string _fileType;
        private string _userId;
        private string _password;
        /// <summary>
        /// Contribution or deduction month and year for a statutory batch, passed unchanged to the
        /// statutory service.
        /// </summary>
        private string _payToMonth, _payToYear;
        private string _employerStatutoryNo;
        /// <summary>
        /// Only the payment init sets this, and nothing shown clears it. After one payment init,
        /// Send gets past this check and relies on the _initType test instead.
        /// </summary>
        private bool isReadyToSend;

        #endregion

        #region Constructor

        // Constructor: Ignore non-trusted SSL only when enabled in the configuration
        public GatewayMgr()
        {
            // Overrides the TrustManager
            ServicePointManager.ServerCertificateValidationCallback +=
                (ValidateRemoteCertificate);    // [2012-05-29]: Comment this line for .NET Framework v.2 
        }

        #endregion

        #region IGatewayMgr Members

        // Initialize Connector with Fike Type
        public bool IniEllaTorService(EllaTorFileType FileType, string PaymentDate)
        {
            // Sets Payment whatever FileType is, so even LHDN_FILE, EPF_FILE or SOCSO_FILE here
            // starts a payment batch; FileType only chooses the _fileType code sent with it.
            this._initType = InitType.Payment;
            // Fresh lists discard any records added since the previous init.
            this._statutoryUploadList = new List<EllaTorStatutoryService.UploadFormat>();
            this._paymentUploadList = new List<EllaTorPaymentService.UploadFormat>();
            this._paymentDate = PaymentDate;

            // An unmatched value takes the default branch and leaves _fileType as it was, which is
            // null on a new instance.
            switch (FileType)
            {
                case EllaTorFileType.MULTIPLE_BANK:
                    this._fileType = SalaryInfo.ELLATOR_FILETYPE;
                    break;
                case EllaTorFileType.LHDN_FILE:
                    this._fileType = LHDN.ELLATOR_FILETYPE;
                    break;
                case EllaTorFileType.EPF_FILE:
                    this._fileType = EPF.ELLATOR_FILETYPE;
                    break;
                case EllaTorFileType.SOCSO_FILE:
                    this._fileType = Socso.ELLATOR_FILETYPE;
                    break;
                default:
                    break;
            }
            this.isReadyToSend = true;

            // Always returns true. The organisation ID and credentials are not set here; the
            // string overload sets them before calling this.
            return true;
        }

        public bool AddMultipleBankPayment(SalaryInfo salaryInfoData)
        {
            // False means the record was not queued, because the last init was not a payment init.
            if (this._initType != InitType.Payment)
                return false;

            EllaTorPaymentService.UploadFormat payment = new EllaTorPaymentService.UploadFormat();

            // Configure all encrypted text
            payment.EmployeeName = Common.EncryptPadModeZero(salaryInfoData.EmployeeName, this._organizationID);
            payment.Amount = Common.EncryptPadModeZero(salaryInfoData.Amount, this._organizationID);
            payment.CreditBankAccount = Common.EncryptPadModeZero(salaryInfoData.CreditBankAccount, this._organizationID);
            payment.CreditBankCode = Common.EncryptPadModeZero(salaryInfoData.CreditBankCode, this._organizationID);
            payment.CreditCustomerID = Common.EncryptPadModeZero(salaryInfoData.CreditCustomerID, this._organizationID);
            payment.DebitBankAccount = Common.EncryptPadModeZero(salaryInfoData.DebitBankAccount, this._organizationID);
            payment.DebitBankCode = Common.EncryptPadModeZero(salaryInfoData.DebitBankCode, this._organizationID);
            payment.DebitCustomerID = Common.EncryptPadModeZero(salaryInfoData.DebitCustomerID, this._organizationID);
            payment.Description = Common.EncryptPadModeZero(salaryInfoData.Description, this._organizationID);
            payment.TransactionIdetifier = Common.EncryptPadModeZero(salaryInfoData.TransactionIdetifier, this._organizationID);

            // Records are sent only by Send, and the list is not cleared afterwards, so a second
            // Send without a new init posts the same records again.
            this._paymentUploadList.Add(payment);

            return true;
        }

        /// <summary>
        /// ReferenceID is combination of Field No.2 (File Referencer ID)+Field No.3 (Record Reference ID)
        /// </summary>
        public Array GetIndividualStatus(int referenceID, string OrganisationID, string ID, string Password, ref string fileStatus, ref string errorDetail)
        {
            Array statusList = null;

            using (ReqClientDataWs portal = new ReqClientDataWs())
            {
                try
                {
                    // Assign OrganisationID to global variable
                    this._organizationID = OrganisationID;

                    // The service receives the credentials encrypted with the organisation ID, the
                    // same scheme Send uses.
                    string mpgUserId = Common.EncryptPadModeZero(ID, OrganisationID);
                    string mpgPassword = Common.EncryptPadModeZero(Password, OrganisationID);

                    // The first argument is a fixed literal, so this lookup only queries
                    // multiple-bank payment files.
                    statusList = portal.GetPaymentStatusFromMPG("Multiple Bank", OrganisationID,
                        mpgUserId, mpgPassword, referenceID, ref fileStatus, ref errorDetail);

                }
                catch (WebException webEx)
                {
                    fileStatus = "2"; //"WebException"
                    errorDetail = webEx.Status.ToString();
                }
                catch (Exception ex)
                {
                    fileStatus = "0";
                    errorDetail = ex.Message;
                }
            }

            return statusList;

        }

        #endregion


        /// <summary>
        /// Combines file-level and record-level status into one EllaTorReturn. FileStatus follows
        /// the same codes as Send ("0" failure, "3" rejected login). StatusCode and RecordStatus
        /// are filled only when a returned record's identifier equals RecordRefID.
        /// </summary>
        public EllaTorReturn GetTransactionStatus(string FileReferenceID, string RecordRefID, string OrganisationID, string UserID, string Password)
        {
            EllaTorReturn returnStatus = new EllaTorReturn();

            #region Get remote file status
            // Runs outside any try, so a null or non-numeric FileReferenceID throws to the caller.
            // For example, "000123" parses to 123.
            int fileRefID = Int32.Parse(FileReferenceID);
            string error = "";
            string rawFileStatus = "";
            // Passes OrganisationID on, which also replaces this instance's stored organisation
            // ID.
            Array ary = this.GetIndividualStatus(fileRefID, OrganisationID,
                                UserID, Password, ref rawFileStatus, ref error);

            // An empty or null status counts as failure ("0"), so the check below treats an empty
            // status as a failed lookup.
            if (String.IsNullOrEmpty(rawFileStatus))
            {
                returnStatus.FileStatus = "0";
            }
            else
            {
                returnStatus.FileStatus = rawFileStatus;
            }

            // If transaction status returns NOT SUCCESS            
            // Or serverside throw exception but C# code disabled Try Catch block            
            // or server does not return any error message
            if (returnStatus.FileStatus.Equals("0") || ary == null || error == null)
            {
                returnStatus.ErrorMessage = "Failed to get transaction status from server." + Environment.NewLine;

                if (String.IsNullOrEmpty(error))
                {
                    returnStatus.ErrorMessage += "Server returns error without detailed message.";

                    if (error == null)
                    {
                        returnStatus.ErrorMessage += Environment.NewLine
                            + "It might be that you have entered wrong User ID or Password.";
                    }

                }
                else
                {
                    // error is non-empty here, so Equals cannot fail on null.
                    if (error.Equals(INVALID_LOGIN_MSG))
                    {
                        returnStatus.FileStatus = "3"; // Stop execution
                    }

                    returnStatus.ErrorMessage += error;
                }
            }
            else // Success get remote file info
            {
                // error cannot be null in this branch, because the condition above already sent
                // null to the failure path. On success it is copied through, usually empty.
                if (error.Equals(INVALID_LOGIN_MSG))
                {
                    returnStatus.FileStatus = "3"; // Stop execution
                }

                returnStatus.ErrorMessage = error;
            }
            #endregion

            // Else get individual record status from file

            if (ary != null)
            {
                // Each element is cast to the payment UploadFormat, so an element of any other
                // type throws an InvalidCastException.
                foreach (EllaTorPaymentService.UploadFormat payment in ary) // statusList
                {
                    // Plain case-sensitive comparison. If several records match, the last one
                    // wins. If none match, StatusCode and RecordStatus stay unset.
                    if (payment.TransactionIdetifier.Equals(RecordRefID))
                    {
                        returnStatus.StatusCode = payment.TransactionStatus;

                        // Maps the service's two-character code to a readable RecordStatus. An
                        // unlisted code keeps StatusCode set but leaves RecordStatus empty.
                        switch (payment.TransactionStatus)
                        {
                            case "99":
                                returnStatus.RecordStatus = "Pending - File pending Review/Approve by Customer";
                                break;
                            case "05":
                                returnStatus.RecordStatus = "Submitted - The file was successfully approved and sent to bank for processing";
                                break;
                            case "03":
                                returnStatus.RecordStatus = "Stop Payment - Stop Payment executed by MaxPayGate Registration on request of Customer.";
                                break;
                            case "04":
                                returnStatus.RecordStatus = "Blocked - The file was blocked by system due to Past Payment Date or Past Cut off Time.";
                                break;
                            case "06":
                                returnStatus.RecordStatus = "Rejected - The file was rejected by customer and is not sent bank.";
                                break;
                            case "00":
                                returnStatus.RecordStatus = "Transaction Successful - Transaction Processed Successfully.";
                                break;
                            case "21":
                                returnStatus.RecordStatus = "Dormant/Closed - Account Closed or Dormant.";
                                break;
                            case "22":
                                returnStatus.RecordStatus = "IC/Passport Mismatch - IC Verification Failed";
                                break;
                            case "23":
                                returnStatus.RecordStatus = "Insufficient Fund - Customer debiting account had insufficient funds to debit.";
                                break;
                            case "24":
                                returnStatus.RecordStatus = "Unable to Process - Unable to process, exact unavailable to process.";
                                break;
                            default:
                                break;
                        }
                    }
                }
            }                

            

            return returnStatus;
        }

        #region IGatewayMgr Members VB6 COMPATIBLE


        /// <summary>
        /// String-based entry point for COM callers. It stores the organisation ID and credentials,
        /// which the enum overload does not, and then delegates to it.
        /// </summary>
        public bool IniEllaTorService(string FileType, string PaymentDate, string OrganisationID, string EmployerBankAc, string ID, string Password)
        {
            this._organizationID = OrganisationID;
            this._userId = ID;
            this._password = Password;
            EllaTorFileType finalFileType;

            // Convert String to Enum EllaTorFileType
            switch (FileType)
            {
                case "MULTIPLE_BANK":
                    finalFileType = EllaTorFileType.MULTIPLE_BANK;
                    break;
                case "LHDN_FILE":
                    finalFileType = EllaTorFileType.LHDN_FILE;
                    break;
                case "EPF_FILE":
                    finalFileType = EllaTorFileType.EPF_FILE;
                    break;
                case "SOCSO_FILE":
                    finalFileType = EllaTorFileType.SOCSO_FILE;
                    break;
                default:
                    finalFileType = EllaTorFileType.MULTIPLE_BANK;
                    break;
            }

            return this.IniEllaTorService(finalFileType, PaymentDate);
        }

        /// <summary>
        /// Posts the queued payment list. FileStatus "1" is success and carries the service's file
        /// reference in StatusCode, "0" is failure, "2" is a network exception and "3" is a
        /// rejected login.
        /// </summary>
        public EllaTorReturn Send()
        {
            EllaTorReturn returnStatus = new EllaTorReturn();

            if (this.isReadyToSend)
            {
                // Reached when a statutory init followed a payment init, because isReadyToSend
                // stays true.
                if (this._initType != InitType.Payment)
                {
                    returnStatus.FileStatus = "0";
                    returnStatus.ErrorMessage = "Not initialized to send payment.";
                    return returnStatus;
                }

                // There is no check for an empty list, so an empty array is posted if no payments
                // were added.
                EllaTorPaymentService.ReqClientDataWs portal = new EllaTorPaymentService.ReqClientDataWs();
                string retval = "";

                // The credentials stay plain in fields and are encrypted here on every send.
                string mpgUserId = Common.EncryptPadModeZero(this._userId, this._organizationID);
                string mpgPassword = Common.EncryptPadModeZero(this._password, this._organizationID);

                try
                {
                    int result = portal.SendPaymentDataToMPG(this._paymentUploadList.ToArray(),
                            this._fileType, this._organizationID,
                            mpgUserId, mpgPassword,
                            this._paymentDate, ref retval);
                    // The service returns an integer reference, and 0 means it refused the file.
                    // For example, 4512 gives FileStatus "1" with StatusCode "4512".
                    string StringReferenceNo = Convert.ToString(result);

                    if (StringReferenceNo == "0")
                    {
                        returnStatus.ErrorMessage = "Failed to submit payment request to server." + Environment.NewLine;

                        // A null detail text gets the wrong-credentials hint. Any other text is
                        // appended, and only the exact invalid-login text switches the status to
                        // "3".
                        if (retval == null)
                        {
                            returnStatus.FileStatus = "0";
                            returnStatus.ErrorMessage += "Payment server returns error without detailed message." + Environment.NewLine
                                + "It might be that you have entered wrong User ID or Password.";
                        }
                        else
                        {
                            if (retval.Equals(INVALID_LOGIN_MSG))
                            {
                                returnStatus.FileStatus = "3"; // Stop execution
                            }
                            else
                            {
                                returnStatus.FileStatus = "0";
                            }

                            returnStatus.ErrorMessage += retval;
                        }
                    }
                    else // Success send info to Server
                    {
                        returnStatus.FileStatus = "1";
                        returnStatus.StatusCode = StringReferenceNo; // Last Inserted File ID (for next round)
                    }

                    return returnStatus;
                }
                catch (WebException webEx)
                {
                    returnStatus.FileStatus = "2"; //"WebException"
                    returnStatus.ErrorMessage = webEx.Message;
                    return returnStatus;
                }

            }
            else
            {
                returnStatus.FileStatus = "0";
                returnStatus.ErrorMessage = "File Not Ready To Send.";
                return returnStatus;
            }

        }

        /// <summary>
        /// Flat-argument form for COM callers. PayFrom values fill the debit side and PayTo values
        /// fill the credit side. The record is then queued through the SalaryInfo overload, so the
        /// payment-init check applies.
        /// </summary>
        public bool AddMultipleBankPayment(string EmployeeName, string Amount,
            string PayFromBankAccount, string PayFromBankCode, string PayFromCustomerID,
            string PayToBankAccount, string PayToBankCode, string PayToCustomerID,
            string Description, string OrganizationCode, string TransactionIdentifier)
        {
            SalaryInfo salary;

            SalaryInfo salaryInfoData = new SalaryInfo();

            salaryInfoData.EmployeeName = EmployeeName;
            salaryInfoData.Amount = Amount;

            salaryInfoData.CreditBankAccount = PayToBankAccount;
            salaryInfoData.CreditBankCode = PayToBankCode;
            salaryInfoData.CreditCustomerID = PayToCustomerID;

            salaryInfoData.DebitBankAccount = PayFromBankAccount;
            salaryInfoData.DebitBankCode = PayFromBankCode;
            salaryInfoData.DebitCustomerID = PayFromCustomerID;

            salaryInfoData.Description = Description;
            salaryInfoData.OrganizationCode = OrganizationCode;
            salaryInfoData.TransactionIdetifier = TransactionIdentifier;

            salary = salaryInfoData;

            // salary and salaryInfoData refer to the same object.
            return AddMultipleBankPayment(salary);
        }

        #endregion Payment VB6 Compatible

        #region IGatewayMgr Members VB6 COMPATIBLE (Statutory)

        // Initialize EPF
        public bool StatutoryEpfInit(string paymentDate,
            string organisationID,
            string userId, string password, string employerEpfNo,
            string contributionMonth, string contributionYear)
        {
            // Starts an EPF batch. It discards both lists and leaves isReadyToSend and _fileType
            // as they were, so Send keeps its own checks for a statutory instance.
            this._initType = InitType.Epf;
            this._statutoryUploadList = new List<EllaTorStatutoryService.UploadFormat>();
            this._paymentUploadList = new List<EllaTorPaymentService.UploadFormat>();

            this._paymentDate = paymentDate;
            this._organizationID = organisationID;
            this._userId = userId;
            this._password = password;
            this._employerStatutoryNo = employerEpfNo;
            this._payToMonth = contributionMonth;
            this._payToYear = contributionYear;

            // Always returns true. Records can be added only after this call.
            return true;
        }

        // Send EPF
        public EllaTorStatutoryReturn StatutoryEpfSend()
        {
            EllaTorStatutoryReturn returnStatus = new EllaTorStatutoryReturn();

            // This kind check comes first, so an instance that was never initialised returns here
            // before reading the still-null list.
            if (this._initType != InitType.Epf)
            {
                returnStatus.Result = (int)StatutoryResult.NotInitialized;
                returnStatus.Message = "Not initialized to send EPF.";
                return returnStatus;
            }

            // An empty list is also reported as NotInitialized (-4), told apart only by the
            // message text.
            if (this._statutoryUploadList.Count <= 0)
            {
                returnStatus.Result = (int)StatutoryResult.NotInitialized;
                returnStatus.Message = "No EPF record added to send list.";
                return returnStatus;
            }

            // Operation to Send EPFD
            try
            {
                // Assign empty string to Message
                returnStatus.Message = "";

                StatutorySubmission objStatutory = new StatutorySubmission();
                
                // The service result becomes Result directly, so any non-zero value the service
                // returns reaches the caller unchanged.
                returnStatus.Result = objStatutory.SendEpfTransactionsToMPG(
                    this._statutoryUploadList.ToArray(), this._organizationID,
                   Common.EncryptPadModeZero(this._userId, this._organizationID),
                   Common.EncryptPadModeZero(this._password, this._organizationID),
                    this._paymentDate, this._employerStatutoryNo, this._payToMonth,
                    this._payToYear, ref returnStatus.Message);

                // A zero result with the invalid-login text becomes LoginFailed (-3). If the
                // service leaves Message null, this Equals throws, and the general catch below
                // reports Exception (-1).
                if (returnStatus.Result == (int)StatutoryResult.Success
                    && returnStatus.Message.Equals(INVALID_LOGIN_MSG))
                {
                    returnStatus.Result = (int)StatutoryResult.LoginFailed;
                }
            }
            catch (WebException webEx)
            {
                returnStatus.Result = (int)StatutoryResult.WebException;
                returnStatus.Message = webEx.Message;
            }
            catch (Exception ex)
            {
                returnStatus.Result = (int)StatutoryResult.Exception;
                returnStatus.Message = ex.Message;
            }

            // The upload list is kept after the send, so repeating the call resubmits the same
            // records.
            return returnStatus;
        }

        /// <summary>
        /// Queues one EPF record with all nine values encrypted under the stored organisation ID.
        /// It returns false without queuing unless the last init was the EPF init.
        /// </summary>
        public bool StatutoryEpfAddRecord(string employeeName,
            string employeeInitials, string employeeIdentityNo, string employeeEpfNo,
            string employeeContributionWithDecimal, string employerContributionWithDecimal,
            string employeeStaffNo, string employeeWages,
            string transactionIdentifier)
        {
            if (this._initType != InitType.Epf)
                return false;

            EllaTorStatutoryService.UploadFormat record = new EllaTorStatutoryService.UploadFormat();

            // Configure all encrypted text
            record.EmployeeName = Common.EncryptPadModeZero(employeeName, this._organizationID);
            record.EmployeeInitials = Common.EncryptPadModeZero(employeeInitials, this._organizationID);
            record.EmployeeIdentityNo = Common.EncryptPadModeZero(employeeIdentityNo, this._organizationID);

            record.EmployeeEpfNo = Common.EncryptPadModeZero(employeeEpfNo, this._organizationID);
            record.EmployeeContribution = Common.EncryptPadModeZero(employeeContributionWithDecimal, this._organizationID);
            record.EmployerContribution = Common.EncryptPadModeZero(employerContributionWithDecimal, this._organizationID);

            record.EmployeeStaffNo = Common.EncryptPadModeZero(employeeStaffNo, this._organizationID);
            record.EmployeeWages = Common.EncryptPadModeZero(employeeWages, this._organizationID);
            record.TransactionIdetifier = Common.EncryptPadModeZero(transactionIdentifier, this._organizationID);

            this._statutoryUploadList.Add(record);

            return true;
        }

        // Initialize SOCSO
        public bool StatutorySocsoInit(string paymentDate,
            string organisationID,
            string userId, string password, string employerSocsoNo,
            string contributionMonth, string contributionYear)
        {
            // Same state reset as the EPF init, but the kind is Socso, and the employer number is
            // stored in the shared statutory field.
            this._initType = InitType.Socso;
            this._statutoryUploadList = new List<EllaTorStatutoryService.UploadFormat>();
            this._paymentUploadList = new List<EllaTorPaymentService.UploadFormat>();

            this._paymentDate = paymentDate;
            this._organizationID = organisationID;
            this._userId = userId;
            this._password = password;
            this._employerStatutoryNo = employerSocsoNo;
            this._payToMonth = contributionMonth;
            this._payToYear = contributionYear;

            return true;
        }

        // Send SOCSO, serverside
        public EllaTorStatutoryReturn StatutorySocsoSend()
        {
            // Follows the EPF send step for step: kind check, empty-list check, encrypted
            // credentials, then the login-text remapping. Only the service method and messages
            // differ.
            EllaTorStatutoryReturn returnStatus = new EllaTorStatutoryReturn();

            if (this._initType != InitType.Socso)
            {
                returnStatus.Result = (int)StatutoryResult.NotInitialized;
                returnStatus.Message = "Not initialized to send SOCSO.";
                return returnStatus;
            }

            if (this._statutoryUploadList.Count <= 0)
            {
                returnStatus.Result = (int)StatutoryResult.NotInitialized;
                returnStatus.Message = "No SOCSO record added to send list.";
                return returnStatus;
            }

            // Operation to Send SOCSO
            try
            {
                // Assign empty string to Message
                returnStatus.Message = "";

                StatutorySubmission objStatutory = new StatutorySubmission();

                returnStatus.Result = objStatutory.SendSocsoTransactionsToMPG(
                    this._statutoryUploadList.ToArray(), this._organizationID,
                   Common.EncryptPadModeZero(this._userId, this._organizationID),
                   Common.EncryptPadModeZero(this._password, this._organizationID),
                    this._paymentDate, this._employerStatutoryNo, this._payToMonth,
                    this._payToYear, ref returnStatus.Message);

                // A success result with the invalid-login text becomes LoginFailed. A null Message
                // ends in the general catch.
                if (returnStatus.Result == (int)StatutoryResult.Success 
                    && returnStatus.Message.Equals(INVALID_LOGIN_MSG))
                {
                    returnStatus.Result = (int)StatutoryResult.LoginFailed;
                }
            }
            catch (WebException webEx)
            {
                returnStatus.Result = (int)StatutoryResult.WebException;
                returnStatus.Message = webEx.Message;
            }
            catch (Exception ex)
            {
                returnStatus.Result = (int)StatutoryResult.Exception;
                returnStatus.Message = ex.Message;
            }

            return returnStatus;
        }

        /// <summary>
        /// A SOCSO record carries only five encrypted values; the other statutory record fields
        /// stay unset.
        /// </summary>
        public bool StatutorySocsoAddRecord(string employeeName,
            string employeeIdentityNo,
            string employeeContributionWithDecimal, string employerContributionWithDecimal,
            string transactionIdentifier)
        {
            if (this._initType != InitType.Socso)
                return false;

            EllaTorStatutoryService.UploadFormat record = new  EllaTorStatutoryService.UploadFormat();

            // Configure all encrypted text
            record.EmployeeName = Common.EncryptPadModeZero(employeeName, this._organizationID);
            record.EmployeeIdentityNo = Common.EncryptPadModeZero(employeeIdentityNo, this._organizationID);

            record.EmployeeContribution = Common.EncryptPadModeZero(employeeContributionWithDecimal, this._organizationID);
            record.EmployerContribution = Common.EncryptPadModeZero(employerContributionWithDecimal, this._organizationID);
            record.TransactionIdetifier = Common.EncryptPadModeZero(transactionIdentifier, this._organizationID);

            this._statutoryUploadList.Add(record);

            return true;
        }

        // Initialize LHDN
        public bool StatutoryLhdnInit(string paymentDate,
            string organisationID,
            string userId, string password, string employerLhdnNo,
            string deductionMonth, string deductionYear)
        {
            // Starts an LHDN batch. The deduction month and year go into the same month/year
            // fields the other statutory kinds use.
            this._initType = InitType.Lhdn;
            this._statutoryUploadList = new List<EllaTorStatutoryService.UploadFormat>();
            this._paymentUploadList = new List<EllaTorPaymentService.UploadFormat>();

            this._paymentDate = paymentDate;
            this._organizationID = organisationID;
            this._userId = userId;
            this._password = password;
            this._employerStatutoryNo = employerLhdnNo;
            this._payToMonth = deductionMonth;
            this._payToYear = deductionYear;

            return true;
        }

        // Send LHDN
        public EllaTorStatutoryReturn StatutoryLhdnSend()
        {
            // Follows the same send flow as EPF and SOCSO, including NotInitialized (-4) for an
            // empty list.
            EllaTorStatutoryReturn returnStatus = new EllaTorStatutoryReturn();

            if (this._initType != InitType.Lhdn)
            {
                returnStatus.Result = (int)StatutoryResult.NotInitialized;
                returnStatus.Message = "Not initialized to send LHDN.";
                return returnStatus;
            }

            if (this._statutoryUploadList.Count <= 0)
            {
                returnStatus.Result = (int)StatutoryResult.NotInitialized;
                returnStatus.Message = "No LHDN record added to send list.";
                return returnStatus;
            }

            // Operation to Send LHDN
            try
            {
                // Assign empty string to Message
                returnStatus.Message = "";

                StatutorySubmission objStatutory = new StatutorySubmission();

                returnStatus.Result = objStatutory.SendLhdnTransactionsToMPG(
                    this._statutoryUploadList.ToArray(), this._organizationID,
                   Common.EncryptPadModeZero(this._userId, this._organizationID),
                   Common.EncryptPadModeZero(this._password, this._organizationID),
                    this._paymentDate, this._employerStatutoryNo, this._payToMonth,
                    this._payToYear, ref returnStatus.Message);

                // As in the other statutory sends, a success result with the invalid-login text
                // becomes LoginFailed (-3).
                if (returnStatus.Result == (int)StatutoryResult.Success
                    && returnStatus.Message.Equals(INVALID_LOGIN_MSG))
                {
                    returnStatus.Result = (int)StatutoryResult.LoginFailed;
                }
            }
            catch (WebException webEx)
            {
                returnStatus.Result = (int)StatutoryResult.WebException;
                returnStatus.Message = webEx.Message;
            }
            catch (Exception ex)
            {
                returnStatus.Result = (int)StatutoryResult.Exception;
                returnStatus.Message = ex.Message;
            }

            return returnStatus;
        }

        /// <summary>
        /// Queues one LHDN record with eight encrypted values. It returns false without queuing
        /// unless the last init was the LHDN init.
        /// </summary>
        public bool StatutoryLhdnAddRecord(string employeeName,
            string employeeIdentityNo,  string employeeLhdnNo,
            string employeePcbAmount, string employeeCp38Amount, 
            string employeeWifeCode, string employeeStaffNo,
            string transactionIdentifier)
        {
            if (this._initType != InitType.Lhdn)
                return false;

            EllaTorStatutoryService.UploadFormat record = new EllaTorStatutoryService.UploadFormat();

            // Configure all encrypted text
            record.EmployeeName = Common.EncryptPadModeZero(employeeName, this._organizationID);
            record.EmployeeIdentityNo = Common.EncryptPadModeZero(employeeIdentityNo, this._organizationID);

            record.EmployeeLhdnNo = Common.EncryptPadModeZero(employeeLhdnNo, this._organizationID);
            record.EmployeePcbAmount = Common.EncryptPadModeZero(employeePcbAmount, this._organizationID);
            record.EmployeeCp38Amount = Common.EncryptPadModeZero(employeeCp38Amount, this._organizationID);

            record.EmployeeWifeCode = Common.EncryptPadModeZero(employeeWifeCode, this._organizationID);
            record.EmployeeStaffNo = Common.EncryptPadModeZero(employeeStaffNo, this._organizationID);
            record.TransactionIdetifier = Common.EncryptPadModeZero(transactionIdentifier, this._organizationID);

            this._statutoryUploadList.Add(record);

            return true;
        }
        #endregion Statutory VB6 Compatible


        /// <summary>
        /// Registered on ServicePointManager by the constructor, so it decides certificate
        /// acceptance for HTTPS connections in the whole application domain, not just this
        /// instance's calls.
        /// </summary>
        static bool ValidateRemoteCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors policyErrors)
        {
            // Read on every callback, so a configuration change takes effect without recreating
            // the object.
            String ignoreSslErrors = ConfigurationManager.AppSettings["IgnoreSslErrors"];

            // A setting that does not parse as a boolean makes Convert.ToBoolean throw a
            // FormatException. A missing or empty setting falls through to the normal check.
            if (!String.IsNullOrEmpty(ignoreSslErrors) && Convert.ToBoolean(ignoreSslErrors))
            {
                return true;
            }

            // Without the override, a certificate is accepted only when there are no SSL policy
            // errors.
            return policyErrors == SslPolicyErrors.None;
        }

    }
}
