/*
 * Holds one license's customer, activation, product, contact and network details in private
 * fields. Each field is read and written only through its own Get/Set method pair. No method
 * checks or converts anything: each setter stores its argument as given, including null, and each
 * getter returns the stored value unchanged. The class declares no constructor, so a new record
 * starts with null strings, false flags, zero seats and the default value of the userType type
 * until callers set them.
 */
using System;

namespace Licensing
{
    /// <summary>
    /// The attribute covers every private field below, so renaming, removing or retyping a field
    /// changes the shape that formatters honoring it write and expect to read back.
    /// </summary>
    [Serializable]
	internal class LicenseRecord
	{
        private string customerName;
        private string customerEmail;
        /// <summary>
        /// For runtime serialization of the whole record to succeed, this field's type must be
        /// serializable as well.
        /// </summary>
        private BRIRITOR.License.LicenseActivation.LicenseUserType userType;
        /// <summary>
        /// The trial and activation flags are independent; nothing here keeps them consistent, so
        /// any combination of the two can be stored.
        /// </summary>
        private bool isTrial;
        private string licenseKey;
        private string activationCode;
        private bool isActivated;
        private string machineId;
        private string productVersion;
        /// <summary>
        /// Kept as text with no parsing or format check, so callers that compare it with a date
        /// have to parse it themselves and handle a null or malformed value.
        /// </summary>
        private string expiryDate;
        private string contactPhone;
        private string companyName;
        private string companyAddress;
        private string countryCode;
        private string city;
        private string postalCode;
        private string productEdition;
        private string supportContact;
        private string registrationId;
        /// <summary>
        /// Defaults to 0, and the setter takes any int, so a negative or zero seat count is stored
        /// as given.
        /// </summary>
        private int maxSeats;
        /// <summary>
        /// Both network settings are raw strings; nothing here validates them as a URI or host
        /// name.
        /// </summary>
        private string serverUrl;
        private string proxyHost;
        private string notes;
        private string referenceCode;

        public string GetCustomerName()
        {
            return customerName;
        }

        public void SetCustomerName(string value)
        {
            customerName = value;
        }

        public string GetCustomerEmail()
        {
            return customerEmail;
        }

        public void SetCustomerEmail(string value)
        {
            customerEmail = value;
        }

        public BRIRITOR.License.LicenseActivation.LicenseUserType GetUserType()
        {
            return userType;
        }

        public void SetUserType(BRIRITOR.License.LicenseActivation.LicenseUserType value)
        {
            userType = value;
        }

        public bool GetIsTrial()
        {
            return isTrial;
        }

        public void SetIsTrial(bool value)
        {
            isTrial = value;
        }

        public string GetLicenseKey()
        {
            return licenseKey;
        }

        public void SetLicenseKey(string value)
        {
            licenseKey = value;
        }

        public string GetActivationCode()
        {
            return activationCode;
        }

        public void SetActivationCode(string value)
        {
            activationCode = value;
        }

        public bool GetIsActivated()
        {
            return isActivated;
        }

        public void SetIsActivated(bool value)
        {
            isActivated = value;
        }

        public string GetMachineId()
        {
            return machineId;
        }

        public void SetMachineId(string value)
        {
            machineId = value;
        }

        public string GetProductVersion()
        {
            return productVersion;
        }

        public void SetProductVersion(string value)
        {
            productVersion = value;
        }

        /// <summary>
        /// Returns exactly the last string passed to SetExpiryDate, or null if it was never set.
        /// </summary>
        public string GetExpiryDate()
        {
            return expiryDate;
        }

        public void SetExpiryDate(string value)
        {
            expiryDate = value;
        }

        public string GetContactPhone()
        {
            return contactPhone;
        }

        public void SetContactPhone(string value)
        {
            contactPhone = value;
        }

        public string GetCompanyName()
        {
            return companyName;
        }

        public void SetCompanyName(string value)
        {
            companyName = value;
        }

        public string GetCompanyAddress()
        {
            return companyAddress;
        }

        public void SetCompanyAddress(string value)
        {
            companyAddress = value;
        }

        public string GetCountryCode()
        {
            return countryCode;
        }

        public void SetCountryCode(string value)
        {
            countryCode = value;
        }

        public string GetCity()
        {
            return city;
        }

        public void SetCity(string value)
        {
            city = value;
        }

        public string GetPostalCode()
        {
            return postalCode;
        }

        public void SetPostalCode(string value)
        {
            postalCode = value;
        }

        public string GetProductEdition()
        {
            return productEdition;
        }

        public void SetProductEdition(string value)
        {
            productEdition = value;
        }

        public string GetSupportContact()
        {
            return supportContact;
        }

        public void SetSupportContact(string value)
        {
            supportContact = value;
        }

        public string GetRegistrationId()
        {
            return registrationId;
        }

        public void SetRegistrationId(string value)
        {
            registrationId = value;
        }

        public int GetMaxSeats()
        {
            return maxSeats;
        }

        /// <summary>
        /// No range limit applies here: for example, SetMaxSeats(-1) makes GetMaxSeats return -1
        /// afterwards.
        /// </summary>
        public void SetMaxSeats(int value)
        {
            maxSeats = value;
        }

        public string GetServerUrl()
        {
            return serverUrl;
        }

        public void SetServerUrl(string value)
        {
            serverUrl = value;
        }

        public string GetProxyHost()
        {
            return proxyHost;
        }

        public void SetProxyHost(string value)
        {
            proxyHost = value;
        }

        public string GetNotes()
        {
            return notes;
        }

        public void SetNotes(string value)
        {
            notes = value;
        }

        public string GetReferenceCode()
        {
            return referenceCode;
        }

        /// <summary>
        /// Like every setter here, this overwrites the previous value, so passing null clears the
        /// reference code and GetReferenceCode then returns null.
        /// </summary>
        public void SetReferenceCode(string value)
        {
            referenceCode = value;
        }
    }
}
