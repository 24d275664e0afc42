/*
 * Holds the data of one license activation as a mutable record: each private field is read and
 * written only through its matching public property, which passes the value straight through with
 * no checks, conversion or side effects. No constructor or method touches the fields, so every
 * value comes from callers, and only code in the same assembly can reach it because the class is
 * internal. The Serializable attribute lets field-based serializers write and read the whole
 * record.
 */
using System;

namespace LicenseActivationModels
{
    /// <summary>
    /// Field-based serializers such as BinaryFormatter store private fields by name and none here
    /// is marked NonSerialized, so all of them are written; renaming, removing or retyping a field
    /// can stop data saved earlier from loading.
    /// </summary>
    [Serializable]
    internal class LicenseActivationRecord
    {
        /// <summary>
        /// With no constructor, a new record starts with every string field null, both int fields 0
        /// and both bool fields false, so readers must allow for null strings.
        /// </summary>
        private string licenseKey;

        private string productName;

        /// <summary>
        /// Until set, this holds the default value of its type, the one whose underlying value is
        /// zero.
        /// </summary>
        private BRIRITOR.License.LicenseActivation.LicenseUserType userType;

        private bool isActivated;

        private string customerName;

        private string customerEmail;

        private bool isTrial;

        private string machineId;

        /// <summary>
        /// Dates are kept as strings in whatever format the caller stored, and nothing here parses
        /// them; comparing two of them as strings orders by characters, so "10/01" sorts before
        /// "9/30" even if that is the later date.
        /// </summary>
        private string activationDate;

        private string expiryDate;

        private string companyName;

        private string companyAddress;

        private string phoneNumber;

        private string country;

        private string city;

        private string postalCode;

        private string region;

        private string street;

        private string invoiceNumber;

        private string orderNumber;

        private string productCode;

        private string productVersion;

        /// <summary>
        /// No range check, so zero or negative values are accepted as given.
        /// </summary>
        private int seatCount;

        private string serverUrl;

        private string activationKey;

        private string confirmationCode;

        private string requestToken;

        /// <summary>
        /// The class never increments this itself; callers must read, add and write back, and in an
        /// unchecked context int.MaxValue plus one wraps to int.MinValue.
        /// </summary>
        private int retryCount;

        private string lastError;

        private string lastResponse;

        private string proxyHost;

        private string proxyUser;

        private string notes;

        private string comments;

        private string tag;

        private string reference;

        private string signature;

        private string checksum;

        private string nonce;

        private string timestamp;

        /// <summary>
        /// Every property follows this pattern: the getter returns the field and the setter assigns
        /// it unchanged, so null and empty strings are stored as is. Binary deserialization fills
        /// fields directly, so any check added to a setter would not run on records that are
        /// loaded.
        /// </summary>
        public string LicenseKey
        {
            get { return licenseKey; }
            set { licenseKey = value; }
        }

        public string ProductName
        {
            get { return productName; }
            set { productName = value; }
        }

        /// <summary>
        /// The setter stores any value of the type, including one with no named member, because
        /// nothing here validates it.
        /// </summary>
        public BRIRITOR.License.LicenseActivation.LicenseUserType UserType
        {
            get { return userType; }
            set { userType = value; }
        }

        /// <summary>
        /// IsActivated and IsTrial are independent flags; the class does not keep them consistent,
        /// so both can be true at once.
        /// </summary>
        public bool IsActivated
        {
            get { return isActivated; }
            set { isActivated = value; }
        }

        public string CustomerName
        {
            get { return customerName; }
            set { customerName = value; }
        }

        public string CustomerEmail
        {
            get { return customerEmail; }
            set { customerEmail = value; }
        }

        public bool IsTrial
        {
            get { return isTrial; }
            set { isTrial = value; }
        }

        public string MachineId
        {
            get { return machineId; }
            set { machineId = value; }
        }

        public string ActivationDate
        {
            get { return activationDate; }
            set { activationDate = value; }
        }

        public string ExpiryDate
        {
            get { return expiryDate; }
            set { expiryDate = value; }
        }

        public string CompanyName
        {
            get { return companyName; }
            set { companyName = value; }
        }

        public string CompanyAddress
        {
            get { return companyAddress; }
            set { companyAddress = value; }
        }

        public string PhoneNumber
        {
            get { return phoneNumber; }
            set { phoneNumber = value; }
        }

        public string Country
        {
            get { return country; }
            set { country = value; }
        }

        public string City
        {
            get { return city; }
            set { city = value; }
        }

        public string PostalCode
        {
            get { return postalCode; }
            set { postalCode = value; }
        }

        public string Region
        {
            get { return region; }
            set { region = value; }
        }

        public string Street
        {
            get { return street; }
            set { street = value; }
        }

        public string InvoiceNumber
        {
            get { return invoiceNumber; }
            set { invoiceNumber = value; }
        }

        public string OrderNumber
        {
            get { return orderNumber; }
            set { orderNumber = value; }
        }

        public string ProductCode
        {
            get { return productCode; }
            set { productCode = value; }
        }

        public string ProductVersion
        {
            get { return productVersion; }
            set { productVersion = value; }
        }

        /// <summary>
        /// Returns whatever was last stored, 0 by default.
        /// </summary>
        public int SeatCount
        {
            get { return seatCount; }
            set { seatCount = value; }
        }

        public string ServerUrl
        {
            get { return serverUrl; }
            set { serverUrl = value; }
        }

        public string ActivationKey
        {
            get { return activationKey; }
            set { activationKey = value; }
        }

        public string ConfirmationCode
        {
            get { return confirmationCode; }
            set { confirmationCode = value; }
        }

        public string RequestToken
        {
            get { return requestToken; }
            set { requestToken = value; }
        }

        public int RetryCount
        {
            get { return retryCount; }
            set { retryCount = value; }
        }

        public string LastError
        {
            get { return lastError; }
            set { lastError = value; }
        }

        public string LastResponse
        {
            get { return lastResponse; }
            set { lastResponse = value; }
        }

        public string ProxyHost
        {
            get { return proxyHost; }
            set { proxyHost = value; }
        }

        public string ProxyUser
        {
            get { return proxyUser; }
            set { proxyUser = value; }
        }

        public string Notes
        {
            get { return notes; }
            set { notes = value; }
        }

        public string Comments
        {
            get { return comments; }
            set { comments = value; }
        }

        public string Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public string Reference
        {
            get { return reference; }
            set { reference = value; }
        }

        public string Signature
        {
            get { return signature; }
            set { signature = value; }
        }

        public string Checksum
        {
            get { return checksum; }
            set { checksum = value; }
        }

        public string Nonce
        {
            get { return nonce; }
            set { nonce = value; }
        }

        /// <summary>
        /// Kept as a string like the date fields, with no parsing or format check.
        /// </summary>
        public string Timestamp
        {
            get { return timestamp; }
            set { timestamp = value; }
        }
    }
}
