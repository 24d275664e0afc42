/*
 * Holds one customer's contact and address details as plain string properties, each backed by its
 * own field with no checks or conversion. RequestFileGenerator.GenerateXML takes the whole object
 * into a request and writes most of its values as CDATA child elements of the customer section,
 * upper-casing some of them first. Every field starts as null, so a caller must set the
 * upper-cased ones before a request is generated.
 */
using System;
using System.Management;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;

namespace BRIRITOR.License.LicenseFiles
{
    /// <summary>
    /// Marked Serializable so runtime serializers can persist the object; all of its state lies in
    /// the private string fields below.
    /// </summary>
    [Serializable]
    public class CustomerInfo
    {
        public CustomerInfo()
        {
        }
        static CustomerInfo()
        {
        }
       
        /// <summary>
        /// GenerateXML calls ToUpper on this value, so a null here throws NullReferenceException
        /// during request generation.
        /// </summary>
        string businessType;
        public string BusinessType
        {
            get
            {
                return this.businessType;
            }
            set
            {
                this.businessType = value;
            }
        }
        /// <summary>
        /// Written into the request as given, without any change of case.
        /// </summary>
        string website;
        public string Website
        {
            get
            {
                return this.website;
            }
            set
            {
                this.website = value;
            }
        }
        string purchaseFromAssociate;
        public string PurchaseFromAssociate
        {
            get
            {
                return this.purchaseFromAssociate;
            }
            set
            {
                this.purchaseFromAssociate = value;
            }
        }
        /// <summary>
        /// Upper-cased by GenerateXML, so it must be non-null before a request is built.
        /// </summary>
        string purchaseFromPartner;
        public string PurchaseFromPartner
        {
            get
            {
                return this.purchaseFromPartner;
            }
            set
            {
                this.purchaseFromPartner = value;
            }
        }
        /// <summary>
        /// Paired with email: each is written to its own element, and neither is altered.
        /// </summary>
        string email2;
        public string Email2
        {
            get
            {
                return this.email2;
            }
            set
            {
                this.email2 = value;
            }
        }
        string email;
        public string Email
        {
            get
            {
                return this.email;
            }
            set
            {
                this.email = value;
            }
        }
        /// <summary>
        /// Mobile and fax numbers, both the plain and the 2 forms, are copied into the request
        /// unchanged, so their original case and spacing are kept.
        /// </summary>
        string mobileNo2;
        public string MobileNo2
        {
            get
            {
                return this.mobileNo2;
            }
            set
            {
                this.mobileNo2 = value;
            }
        }
        string mobileNo;
        public string MobileNo
        {
            get
            {
                return this.mobileNo;
            }
            set
            {
                this.mobileNo = value;
            }
        }
        string faxNo2;
        public string FaxNo2
        {
            get
            {
                return this.faxNo2;
            }
            set
            {
                this.faxNo2 = value;
            }
        }
        string faxNo;
        public string FaxNo
        {
            get
            {
                return this.faxNo;
            }
            set
            {
                this.faxNo = value;
            }
        }
        /// <summary>
        /// Upper-cased during generation, so a null value throws there.
        /// </summary>
        string regNo;
        public string RegNo
        {
            get
            {
                return this.regNo;
            }
            set
            {
                this.regNo = value;
            }
        }
        /// <summary>
        /// Both contact person fields are upper-cased by GenerateXML, so both need a value, even an
        /// empty string, before generation.
        /// </summary>
        string contactPerson2;
        public string ContactPerson2
        {
            get
            {
                return this.contactPerson2;
            }
            set
            {
                this.contactPerson2 = value;
            }
        }
        string contactPerson;
        public string ContactPerson
        {
            get
            {
                return this.contactPerson;
            }
            set
            {
                this.contactPerson = value;
            }
        }
        /// <summary>
        /// Salutation and Salutation2 are both upper-cased as well, so neither may be null when
        /// GenerateXML runs.
        /// </summary>
        string salutation2;
        public string Salutation2
        {
            get
            {
                return this.salutation2;
            }
            set
            {
                this.salutation2 = value;
            }
        }
        string salutation;
        public string Salutation
        {
            get
            {
                return this.salutation;
            }
            set
            {
                this.salutation = value;
            }
        }
        /// <summary>
        /// Extensions are written as given; in GenerateXML, ContactNoExt follows ContactNo2 and
        /// ContactNoExt2 follows ContactNoExt.
        /// </summary>
        string contactNoExt2;
        public string ContactNoExt2
        {
            get
            {
                return this.contactNoExt2;
            }
            set
            {
                this.contactNoExt2 = value;
            }
        }
        string contactNoExt;
        public string ContactNoExt
        {
            get
            {
                return this.contactNoExt;
            }
            set
            {
                this.contactNoExt = value;
            }
        }
        /// <summary>
        /// Contact numbers go into the request unchanged, with ContactNo written before ContactNo2.
        /// </summary>
        string contactNo2;
        public string ContactNo2
        {
            get
            {
                return this.contactNo2;
            }
            set
            {
                this.contactNo2 = value;
            }
        }
        string contactNo;
        public string ContactNo
        {
            get
            {
                return this.contactNo;
            }
            set
            {
                this.contactNo = value;
            }
        }
        /// <summary>
        /// Country, like state and city, is upper-cased before writing: a value of "north" is
        /// written as "NORTH".
        /// </summary>
        string country;
        public string Country
        {
            get
            {
                return this.country;
            }
            set
            {
                this.country = value;
            }
        }
        string state;
        public string State
        {
            get
            {
                return this.state;
            }
            set
            {
                this.state = value;
            }
        }
        /// <summary>
        /// Postcode is the one address field that keeps its original case.
        /// </summary>
        string postcode;
        public string Postcode
        {
            get
            {
                return this.postcode;
            }
            set
            {
                this.postcode = value;
            }
        }
        string city;
        public string City
        {
            get
            {
                return this.city;
            }
            set
            {
                this.city = value;
            }
        }
        string address3;
        public string Address3
        {
            get
            {
                return this.address3;
            }
            set
            {
                this.address3 = value;
            }
        }
        string address2;
        public string Address2
        {
            get
            {
                return this.address2;
            }
            set
            {
                this.address2 = value;
            }
        }
        string address1;
        public string Address1
        {
            get
            {
                return this.address1;
            }
            set
            {
                this.address1 = value;
            }
        }
        /// <summary>
        /// Branch is written as given, right after the upper-cased name.
        /// </summary>
        string branch;
        public string Branch
        {
            get
            {
                return this.branch;
            }
            set
            {
                this.branch = value;
            }
        }
        /// <summary>
        /// Name is the first customer element GenerateXML writes, upper-cased, so it must be set.
        /// </summary>
        string name;
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }
    }

}
