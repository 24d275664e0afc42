using System;
using System.Text;
using BRIRITOR.Network.MessageFactory;

namespace BRIRITOR.Network
{
	/// <summary>
	/// Summary description for LicenseNetworkMessagePacket.
	/// </summary>
	public class LicenseNetworkMessagePacket
	{
		#region Variable deceleration
		private NetworkMessage.LicenseNetworkMessage messageType;
		private string messageContent;
		private int numberOfLicenseUsed = 0;
		private int maxNumberOfLicense = 0;
		private string productCode="";
		private string productSerialCode="";
		private string hardDiskVolumeNo="";
		private string countryCode="";
		private int machineType=0;
		private int licenseType=0;
		private int isPayrollFull=0;
		private int isCashManagement=0;
		private string handShakeKey="";
		private string versionID="";
		private string reservedInfo1="";
		private string reservedInfo2="";
		private string reservedInfo3="";
		private string userID="";
		private string releaseDate="";
		private string productSeriesId="";
		
		#endregion 
		#region Constructor
		/// <summary>
		/// Constructor that setup the information according to the parameter
		/// </summary>
		/// <param name="messageContent">The message to decode as license message</param>
		public LicenseNetworkMessagePacket(string messageContent)
		{
            // IndexOf finds the first separator, so the packed body may itself contain the
            // separator without affecting the split.
            int indexOfAt = messageContent.IndexOf(TextEncoding.DecodeBase64("OgA="));
            
            // If the separator is missing or is the first character, nothing is parsed: the type
            // stays at its default and messageContent stays null.
            if (indexOfAt > 0)
            {
                try 
                {

                    //get message type
                    this.messageType = (NetworkMessage.LicenseNetworkMessage) Int32.Parse(messageContent.Substring(0,indexOfAt));
                    // Everything after the first separator is the packed body.
                    string newMessage = messageContent.Substring(indexOfAt+1);
                    NetworkMessageFactoryV3 messageFactory = new NetworkMessageFactoryV3();


                    // The body must be unpacked before it can be split into fields, since the
                    // sender packs it with the same factory type.
                    this.messageContent = messageFactory.UnPackageMessage(newMessage);

                    // These four types carry bodies that are not product licence records, so they
                    // are kept whole in messageContent.
                    switch (messageType)
                    {
                        case NetworkMessage.LicenseNetworkMessage.LIST_ACCESS:
                           
                            break;
                        case NetworkMessage.LicenseNetworkMessage.LIST_LICENSES:
                            
                            break;
                        case NetworkMessage.LicenseNetworkMessage.DEMO_FAIL:

                            break;
                        case NetworkMessage.LicenseNetworkMessage.DEMO_SUCCESS:

                            break;
                        default :
                             // Every other type, including ones not listed in the enum, is split
                             // into product fields.
                             GenerateProductInfo(); 
                            break;
                    }
                }
                catch(Exception)
                {
                    // Any failure here becomes a NetworkMessageException, and the original
                    // exception is discarded. This covers a non-numeric type prefix, a failed
                    // unpack or a non-numeric integer field.
                    throw new NetworkMessageException();
                }
               
            }
            
		}
		#endregion
		#region Public method

        /// <summary>
        /// Generate a message to sent to the client 
        /// </summary>
        /// <param name="messageType">type of the message body</param>
        /// <param name="messageContent">The message body</param>
        /// <returns>the message to send</returns>
        public static string GenerateMessageForSending(NetworkMessage.LicenseNetworkMessage messageType, string messageContent)
        {
            // The output is the numeric type, then the separator, then the packed body. For
            // example, SIGNIN gives "1", the separator, then the packed text.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            int intMessageType = (int) messageType;

            //Compress the message body
            NetworkMessageFactoryV3 messageFactory = new NetworkMessageFactoryV3();
            // The body is packed here, so callers pass plain text, never an already packed body.
            string newMessageContent = messageFactory.PackageMessage(messageContent);


            // The integer value is written, not the enum name, because the reader parses it with
            // Int32.Parse.
            sb.Append(intMessageType);
            sb.Append(TextEncoding.DecodeBase64("OgA="));
            sb.Append(newMessageContent);

            return sb.ToString();
        }

		/// <summary>
		/// This rebuilds the wire form from the parsed type and the unpacked content, packing the
		/// body again in the same way as GenerateMessageForSending.
		/// </summary>
		public string GetMessageForSending()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			int intMessageType = (int) this.messageType;

            //Compress the message body
            NetworkMessageFactoryV3 messageFactory = new NetworkMessageFactoryV3();
            string messageContent = messageFactory.PackageMessage(this.messageContent);


			sb.Append(intMessageType);
			sb.Append(TextEncoding.DecodeBase64("OgA="));
			sb.Append(messageContent);

			return sb.ToString();			
		}


        /// <summary>
        /// Generate product information from the message.
        /// </summary>
        public void GenerateProductInfo()
        {
            // This reads fields by position from the unpacked body, separated by '|'. Each field
            // is written only if its cell is present.
            string content = this.messageContent;
            string[] cell = new String[17];

            char[] delimiter = new char[] { '|' };

            //empty content, wrong content
            if (content == "")
            {
                // An empty body leaves every field at its default.
                return;
            }

            // Split replaces the array allocated above, so the cell count is whatever the body
            // holds. Missing trailing cells leave their fields at defaults.
            cell = content.Split(delimiter);

           

            // Cells past the last handled index fall to the default branch and are ignored.
            for (int i = 0; i < cell.Length; i++)
            {

              string str = cell[i];

                // The cell index fixes the meaning, so the sender and this switch must agree on
                // field order.
                switch (i)
                {

                    case 0:
                        // 1st cell-number of license used
                        this.numberOfLicenseUsed = Convert.ToInt32(str);
                        break;
                    case 1:
                        // 2nd cell-number of license
                        this.maxNumberOfLicense = Convert.ToInt32(str);
                        break;
                    case 2:
                        // 3rd cell-product code
                        this.productCode = str;
                        break;
                    case 3:
                        // 4th cell-machine type
                        this.machineType = Convert.ToInt32(str);
                        break;
                    case 4:
                        // 5th cell-hard disk serial number
                        this.hardDiskVolumeNo = str;
                        break;
                    case 5:
                        // 6th cell-country code
                        this.countryCode = str;
                        break;
                    case 6:
                        //7th cell      
                        this.productSerialCode = str;
                        break;
                    case 7:
                        //8th cell                         
                        this.licenseType = Convert.ToInt32(str);
                        break;
                    case 8:
                        //9th cell 
                        this.isPayrollFull= Convert.ToInt32(str);
                        break;
                    case 9:
                        //10th cell
                        this.isCashManagement = Convert.ToInt32(str);
                        break;
                    case 10:
                        //11th cell
                        this.handShakeKey = str;
                        break;
                    case 11:
                        //12th cell
                        this.versionID = str;
                        break;
                    case 12:
                        //13th cell
                        this.reservedInfo1 = str;
                        break;
                    case 13:
                        //14th cell
                        this.reservedInfo2 = str;
                        break;
                    case 14:
                        //15th cell
                        this.reservedInfo3 = str;
                        break;
                    case 15:
                        //16th cell
                        this.userID = str;
                        break;
                    case 16:
                        //17th cell
                        this.releaseDate = str.Remove(0,1);
                        break;
                    case 17:
                        //18th cell
                        this.productSeriesId = str;
                        break;
                    default:
                        //do nothing
                        break;
                }

            }

        }
		#endregion 
		#region Get property
		/// <summary>
		/// Provide method to retrieve the value of MessageType. The type of the content
		/// of the message.
		/// </summary>
		/// <returns>The message type of this instance of netowkr message</returns>
		public NetworkMessage.LicenseNetworkMessage GetMessageType()
		{
			// This is the numeric type read from the prefix, or the enum default if no separator
			// was found.
			return this.messageType;
		}

		/// <summary>
		/// To retrieve the message content.
		/// </summary>
		/// <returns>The message content</returns>
		public string GetMessageContent()
		{
			// This returns the unpacked body, not the wire form.
			return this.messageContent;
		}

		/// <summary>
		/// to retrieve/ extracted the product code from the content of the message.
		/// </summary>
		/// <returns>The product code extracted from the message</returns>
		public string GetProductCode()
		{
			return this.productCode; 
		}

		/// <summary>
		/// to retrieve/ extracted the maximum number of license from the content of the message.
		/// </summary>
		/// <returns>The maximum number of license extracted from the message</returns>
		public int GetMaxNumberOfLicense()
		{
			return this.maxNumberOfLicense;
		}

		/// <summary>
		/// to retrieve/ extracted the number of license used from the content of the message.
		/// </summary>
		/// <returns>The number of license used extracted from the message</returns>
		public int GetNumberofLicenseUsed()
		{
			return this.numberOfLicenseUsed;
		}
	
		/// <summary>
		/// to retrieve/ extracted the hard disk serial number from the content of the message.
		/// </summary>
		/// <returns>The hard disk serial number extracted from the message</returns>
		public string GetHarddiskVolumeNo() 		
		{
			return this.hardDiskVolumeNo;
		}

		/// <summary>
		/// to retrieve/ extracted the country code from the content of the message.
		/// </summary>
		/// <returns>The country code extracted from the message</returns>
		public string GetCountryCode()
		{
			return this.countryCode;
		}

		/// <summary>
		/// to retrieve/ extracted the machine level from the content of the message.
		/// </summary>
		/// <returns>The machine level extracted from the message</returns>
		public int GetMachineType()
		{
			return this.machineType;
		}

		/// <summary>
		/// to retrieve/ extracted the licenseType from the content of the message.
		/// </summary>
		/// <returns>The license type extracted from the message</returns>
		public int GetLicenseType()
		{
			return this.licenseType;
		}
		/// <summary>
		/// Get the content of message
		/// </summary>
		public string GetALLContent()
		{			
			// This returns the same unpacked body as GetMessageContent.
			return this.messageContent ;
		}

        /// <summary>
        /// Get the payroll full flag
        /// </summary>
        public int GetIsPayrollFull()
        {
            return this.isPayrollFull;
        }

        /// <summary>
        /// Get the cash management flag
        /// </summary>
        public int GetIsCashManagement()
        {
            return this.isCashManagement;
        }


        /// <summary>
        /// Get the product serial code
        /// </summary>
        public string GetProductSerialCode()
        {
            return this.productSerialCode;
        }

        

        /// <summary>
        /// Get the version ID
        /// </summary>
        public string GetVersionID()
        {
            return this.versionID;
        }

        /// <summary>
        /// Expose handshake key
        /// </summary>
        public string GetHandShakeKey()
        {
            return this.handShakeKey;
        }


        /// <summary>
        /// To retrieve the User ID
        /// </summary>
        public string GetUserID()
        {
            return this.userID;
        }


        /// <summary>
        /// Release Date
        /// </summary>
        public string GetReleaseDate()
        {
            return this.releaseDate;
        }

        /// <summary>
        /// Product Series ID
        /// </summary>
        private string GetProductSeriesID()
        {
            return this.productSeriesId;
        }
		#endregion
    }
}
