using BRIRITOR.License.LicenseActivation;

namespace b
{
    /// <summary>
    /// The licence activation data that the wizard pages get and set (IActivationHost): the host
    /// fills it, hands it to each page and reads it back.
    /// </summary>
    public class LicenseActInfo
    {
        private string companyName;
        public string GetCompanyName() { return companyName; }
        public void SetCompanyName(string value) { companyName = value; }

        private string registrationNo;
        public string GetRegistrationNo() { return registrationNo; }
        public void SetRegistrationNo(string value) { registrationNo = value; }

        private string address1;
        public string GetAddress1() { return address1; }
        public void SetAddress1(string value) { address1 = value; }

        private string address2;
        public string GetAddress2() { return address2; }
        public void SetAddress2(string value) { address2 = value; }

        private string address3;
        public string GetAddress3() { return address3; }
        public void SetAddress3(string value) { address3 = value; }

        private string city;
        public string GetCity() { return city; }
        public void SetCity(string value) { city = value; }

        private string postCode;
        public string GetPostCode() { return postCode; }
        public void SetPostCode(string value) { postCode = value; }

        private string state;
        public string GetState() { return state; }
        public void SetState(string value) { state = value; }

        private string country;
        public string GetCountry() { return country; }
        public void SetCountry(string value) { country = value; }

        private string contactNo;
        public string GetContactNo() { return contactNo; }
        public void SetContactNo(string value) { contactNo = value; }

        private string contactNo2;
        public string GetContactNo2() { return contactNo2; }
        public void SetContactNo2(string value) { contactNo2 = value; }

        private string contactNoExt;
        public string GetContactNoExt() { return contactNoExt; }
        public void SetContactNoExt(string value) { contactNoExt = value; }

        private string contactNoExt2;
        public string GetContactNoExt2() { return contactNoExt2; }
        public void SetContactNoExt2(string value) { contactNoExt2 = value; }

        private string fax;
        public string GetFax() { return fax; }
        public void SetFax(string value) { fax = value; }

        private string fax2;
        public string GetFax2() { return fax2; }
        public void SetFax2(string value) { fax2 = value; }

        private string mobile;
        public string GetMobile() { return mobile; }
        public void SetMobile(string value) { mobile = value; }

        private string mobile2;
        public string GetMobile2() { return mobile2; }
        public void SetMobile2(string value) { mobile2 = value; }

        private string email;
        public string GetEmail() { return email; }
        public void SetEmail(string value) { email = value; }

        private string email2;
        public string GetEmail2() { return email2; }
        public void SetEmail2(string value) { email2 = value; }

        private string contactPerson;
        public string GetContactPerson() { return contactPerson; }
        public void SetContactPerson(string value) { contactPerson = value; }

        private string contactPerson2;
        public string GetContactPerson2() { return contactPerson2; }
        public void SetContactPerson2(string value) { contactPerson2 = value; }

        private string salutation;
        public string GetSalutation() { return salutation; }
        public void SetSalutation(string value) { salutation = value; }

        private string salutation2;
        public string GetSalutation2() { return salutation2; }
        public void SetSalutation2(string value) { salutation2 = value; }

        private string businessType;
        public string GetBusinessType() { return businessType; }
        public void SetBusinessType(string value) { businessType = value; }

        private string website;
        public string GetWebsite() { return website; }
        public void SetWebsite(string value) { website = value; }

        private string purchaseFromPartner;
        public string GetPurchaseFromPartner() { return purchaseFromPartner; }
        public void SetPurchaseFromPartner(string value) { purchaseFromPartner = value; }

        private string purchaseFromAssociate;
        public string GetPurchaseFromAssociate() { return purchaseFromAssociate; }
        public void SetPurchaseFromAssociate(string value) { purchaseFromAssociate = value; }

        private string licenseEdition;
        public string GetLicenseEdition() { return licenseEdition; }
        public void SetLicenseEdition(string value) { licenseEdition = value; }

        private string licenseType;
        public string GetLicenseType() { return licenseType; }
        public void SetLicenseType(string value) { licenseType = value; }

        private string productType;
        public string GetProductType() { return productType; }

        private string serialNo;
        public string GetSerialNo() { return serialNo; }
        public void SetSerialNo(string value) { serialNo = value; }

        private bool registrationOption;
        public bool GetRegistrationOption() { return registrationOption; }
        public void SetRegistrationOption(bool value) { registrationOption = value; }

        private int activationStatus;
        public void SetActivationStatus(int value) { activationStatus = value; }

        private int optionFlag;
        public void SetOptionFlag(int value) { optionFlag = value; }

        private LicenseUserType licenseUserType;
        public LicenseUserType GetLicenseUserType() { return licenseUserType; }
        public void SetLicenseUserType(LicenseUserType value) { licenseUserType = value; }

        private string requestFilePath;

        /// <summary>Sets the request file path (ActivationPathControl).</summary>
        public void n5lyFfj1m(string path) { requestFilePath = path; }

        /// <summary>The value the request file name format is filled with: the serial no.</summary>
        public string cl2dMu1kIf() { return serialNo; }
    }
}
