/*
 * Carries a customer's contact and address details as a record of string properties. Each property
 * reads and writes one private field, with no checks or conversion. Several items come in pairs
 * (contact number, extension, salutation, contact person, fax, mobile, email), and each half of a
 * pair has its own field, so setting one leaves the other unchanged. There is no declared
 * constructor, so every field starts as null until a caller sets it.
 */
using System;

namespace BRIRITOR.License.LicenseFiles
{
    /// <summary>
    /// Field-based serializers such as BinaryFormatter record the private field names below, so
    /// renaming a field breaks reading data written before the rename.
    /// </summary>
    [Serializable]
    public class CustomerInfo
    {
        // Properties
        public string Name
        {
            // Returns the stored reference as is, so an unset name reads back as null rather than
            // an empty string.
            get
            {
                return this.name;
            }
            // Accepts any value, including null, empty or very long strings. No setter in this
            // class trims or length-checks its input.
            set
            {
                this.name = value;
            }
        }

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

        public string Address1
        {
            get
            {
                // The three address lines are independent. A null Address2 does not move Address3
                // up, so code that prints them must skip the gaps itself.
                return this.address1;
            }
            set
            {
                this.address1 = value;
            }
        }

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

        public string Postcode
        {
            get
            {
                // Held as text, so leading zeros survive and no numeric or country-specific format
                // is enforced.
                return this.postcode;
            }
            set
            {
                this.postcode = value;
            }
        }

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

        public string ContactNo
        {
            get
            {
                // The extension lives in ContactNoExt and is never appended to the number here. A
                // caller that wants "number ext. 12" must join the two.
                return this.contactNo;
            }
            set
            {
                this.contactNo = value;
            }
        }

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

        public string Salutation
        {
            get
            {
                // Salutation and ContactPerson are stored apart, so any greeting that combines
                // them is built by the caller.
                return this.salutation;
            }
            set
            {
                this.salutation = value;
            }
        }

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

        public string RegNo
        {
            get
            {
                // Kept as a string, so separators and leading zeros in the value are preserved
                // exactly.
                return this.regNo;
            }
            set
            {
                this.regNo = value;
            }
        }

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

        public string Email
        {
            get
            {
                // No format check is made, so text without an '@' or with spaces is stored
                // unchanged.
                return this.email;
            }
            set
            {
                this.email = value;
            }
        }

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

        public string PurchaseFromPartner
        {
            get
            {
                // Both purchase fields can be set at once; nothing here makes PurchaseFromPartner
                // and PurchaseFromAssociate exclusive.
                return this.purchaseFromPartner;
            }
            set
            {
                this.purchaseFromPartner = value;
            }
        }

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

        public string Website
        {
            get
            {
                // Stored exactly as given. No scheme is added and the text is not parsed as a URI.
                return this.website;
            }
            set
            {
                this.website = value;
            }
        }

        public string BusinessType
        {
            get
            {
                // Free text rather than a fixed set of values, so "Retail" and "retail" count as
                // different values in any ordinal comparison.
                return this.businessType;
            }
            set
            {
                this.businessType = value;
            }
        }


        // Fields
        private string name;
        /// <summary>
        /// Together with name above, these 28 fields back the 28 properties one-to-one and in the
        /// same order. A new property therefore needs its own field here.
        /// </summary>
        private string branch;
        private string address1;
        private string address2;
        private string address3;
        private string city;
        private string postcode;
        private string state;
        private string country;
        private string contactNo;
        private string contactNo2;
        private string contactNoExt;
        private string contactNoExt2;
        private string salutation;
        private string salutation2;
        private string contactPerson;
        private string contactPerson2;
        private string regNo;
        private string faxNo;
        private string faxNo2;
        private string mobileNo;
        private string mobileNo2;
        private string email;
        private string email2;
        private string purchaseFromPartner;
        private string purchaseFromAssociate;
        private string website;
        private string businessType;
    }
}
