using System;

namespace BRIRITOR.Phoenix.License
{
    /// <summary>
    /// Customer details as License Central keeps them.
    /// </summary>
    [Serializable()]
    public class SageCustomerProfile
    {
        public String CompanyNo { get; set; }
        public String CompanyName { get; set; }
        public String Address { get; set; }
        public String City { get; set; }
        public String PostCode { get; set; }
        public String State { get; set; }
        public String Country { get; set; }
        public String Salutation { get; set; }
        public String LastName { get; set; }
        public String FirstName { get; set; }
        public String PhoneNo { get; set; }
        public String MobileNo { get; set; }
        public String FaxNo { get; set; }
        public String Email { get; set; }
        public String Password { get; set; }
        public String SNO { get; set; }
        public String CustomerId { get; set; }
    }
}
