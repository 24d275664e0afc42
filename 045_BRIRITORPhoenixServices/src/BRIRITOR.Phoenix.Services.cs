/*
 * Serializable message objects carry the results of license service calls: a success flag, a text
 * message, a customer id, license data and a hash string. A separate helper checks network reach
 * by sending an HTTPS request to a fixed host.
 */
using System;
using BRIRITOR.Phoenix.License;

namespace BRIRITOR.Phoenix.Services
{
  	#region LicenseServiceMessage Class
	[Serializable()]
	public class LicenseServiceMessage
	{
		/// <summary>
		/// By default a new message reports success with customer id "0" and an empty message,
		/// until the service overwrites these fields.
		/// </summary>
		private bool _boolValue = true;
		private string _customerId = "0";
		private string _message = "";
        private string _appVersion = string.Empty;
        private PhoenixLicenseItem _license;
        private PhoenixMobileLicenseGroup _phoenixMlg;
		private string _hashCode;

		public bool		BoolValue		
		{
			get { return _boolValue; }
			set { _boolValue = value; }
		}

		public PhoenixLicenseItem License
		{
			get { return _license; }
			set { _license = value; }
		}

		public PhoenixMobileLicenseGroup PhoenixMlg
		{
			get { return _phoenixMlg; }
			set { _phoenixMlg = value; }
		}

		public string	Message			
		{
			get { return _message; }
			set { _message = value; }
		}

		public string HashCode
		{
			get { return _hashCode; }
			set { _hashCode = value; }
		}

		public string CustomerId
		{
			get { return _customerId; }
			set { _customerId = value; }
		}
	}
	#endregion

    #region MobileLicenseMessage Class
    [Serializable()]
    public class MobileLicenseMessage
    {
        public string MoKey { get; set; }
        public string Message  { get; set; }
    }
    #endregion

    #region NetworkConnection Class
    public class NetworkConnection
    {
        /// <summary>
        /// Tries each host in order and stops at the first one that answers. Any exception,
        /// including an error status thrown by GetResponse, counts as a failure, so the result
        /// reflects only the last host tried.
        /// </summary>
        public bool isConnectionAvailable()
        {
            bool isAvailable = true;

            string[] urlLst = { "license.vendor.example" };

            foreach (string url in urlLst)
            {
                try
                {
                    var req = System.Net.WebRequest.Create("https://" + url);
                    // The response is disposed at once, because only whether the request succeeds
                    // matters.
                    using (req.GetResponse()) { }

                    isAvailable = true;
                    break;
                }
                catch (Exception)
                {
                    isAvailable = false;
                    // With the single listed host, a failure pauses one second before the loop
                    // ends, so a false result arrives about a second later than the failed
                    // request.
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
            }

            return isAvailable;
        }
    }
    #endregion
}
