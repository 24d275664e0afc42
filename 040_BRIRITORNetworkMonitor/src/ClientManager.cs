/*
 * Fetches access and license records from a server through SocketClient and parses them into
 * public lists for the monitor to read. GetDetailsfromServer gets the port from getPortNumber,
 * requests the access list and then the license list, and passes each non-empty reply to
 * getMessageIntoList. That method splits the reply on '|' into raw records, and setAccessToList or
 * setLicenseToList splits each record on ';' into typed entries. Each parse replaces its lists
 * instead of appending, so callers should read them only after GetDetailsfromServer returns.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using System.Windows.Forms;
using System.IO;
using BRIRITOR.Network.SocketClient;

namespace BRIRITOR.Network.Monitor
{
    class ClientManager
    {
        #region Veriable

        /// <summary>
        /// Shared by every OpenKey call; each Load replaces the document's previous contents.
        /// </summary>
        XmlDocument xmlDoc = new XmlDocument();

        /// <summary>
        /// Fallback port, used when the config file gives no portno or reading it fails.
        /// </summary>
        private int _portNumber = 3737;

        /// <summary>
        /// Raw access records; getMessageIntoList resets this list and _messageList2 on every call,
        /// so after the license reply is parsed this list is empty while _AccessList keeps its
        /// entries.
        /// </summary>
        public List<messageList> _messageList = new List<messageList>();

        public List<messageList> _messageList2 = new List<messageList>();

        public List<AccessList> _AccessList = new List<AccessList>();

        public List<LicenseList> _LicenseList = new List<LicenseList>();
        #endregion

        #region Property [Access  List]
        /// <summary>
        /// Ip Adderess , Product Name, Accessed Time , User ID 
        /// </summary>
        public class messageList
        {
            public string context = "";

            public messageList(string context)
            {
                this.context = context;
            }
        }

        public class AccessList
        {
            public string IpAddress = "";
            public string productCode = "";
            public string userId = "";
            public string accessTime = "";

            /// <summary>
            /// setAccessToList passes the fields in record order: IP, product, user, time.
            /// </summary>
            public AccessList(string IpAddress, string productCode, string userID, string accessTime)
            {
                this.IpAddress = IpAddress;
                this.productCode = productCode;
                this.userId = userID;
                this.accessTime = accessTime;
            }
        }

        public class LicenseList
        {
            public string productCode = "";
            public string numUsers = "";
            public string maxUsers = "";
            public string licenseType = "";

            /// <summary>
            /// setLicenseToList always passes "" for licenseType, since records carry only three
            /// used fields.
            /// </summary>
            public LicenseList(string productCode, string numUsers, string maxUsers, string licenseType)
            {
                this.productCode = productCode;
                this.numUsers = numUsers;
                this.maxUsers = maxUsers;
                this.licenseType = licenseType;
            }
        }
        #endregion

        #region Get details From Server
        /// <summary>
        /// All exceptions are swallowed, so a failure leaves whatever lists were already set; if
        /// the license request throws, the access list from this call is still in place.
        /// </summary>
        public void GetDetailsfromServer(string IpAddress)
        {
            int iPortNo = getPortNumber();

            try
            {
                #region Get Access List
                string accessListMessage = "";

                string licenseListMessage = "";

                SocketClient sClient = new SocketClient();
                sClient.GetAccesList(IpAddress, iPortNo, "", "", "9.3");

                // The text from sClient.ToString() after each request is treated as that request's
                // reply, so it must be read before the next request on the same instance.
                accessListMessage = sClient.ToString();

                // An empty reply skips parsing and leaves the previous lists untouched.
                if (!string.IsNullOrEmpty(accessListMessage))
                {
                    getMessageIntoList(accessListMessage, "ACCESS");
                }

                sClient.GetLicenseList(IpAddress, iPortNo, "", "", "9.3");

                licenseListMessage = sClient.ToString();

                if (!string.IsNullOrEmpty(licenseListMessage))
                {
                    getMessageIntoList(licenseListMessage, "LICENSE");
                }
                #endregion

            }
            catch { }
        }

        private void getMessageIntoList(string message, string type)
        {
            string[] splitMessage = new string[] { };

            char[] messageSperator = new char[] { '|' };

            if (message == "") { } else
            {
                // Both raw lists are replaced here whatever the type, which is why parsing one
                // reply clears the other's raw records.
                _messageList = new List<messageList>();

                _messageList2 = new List<messageList>();

                // For example "A;B|C;D|" splits into "A;B", "C;D" and a trailing "", which the
                // typed parsers later drop because its first field is empty.
                splitMessage = message.Split(messageSperator);

                for (int i = 0; i < splitMessage.Length; i++)
                {
                    string context = splitMessage[i];

                    // Any type other than "ACCESS" is treated as license data.
                    if (type == "ACCESS")
                    {
                        _messageList.Add(new messageList(context));
                    } else
                    {
                        _messageList2.Add(new messageList(context));
                    }
                }

                if (type == "ACCESS")
                {
                    setAccessToList();
                } else
                {
                    setLicenseToList();
                }
            }
        }

        private void setLicenseToList()
        {
            // The typed list is rebuilt from scratch, so entries from earlier calls never
            // accumulate.
            _LicenseList = new List<LicenseList>();

            for (int i = 0; i < _messageList2.Count; i++)
            {
                string context = _messageList2[i].context;

                string[] splitData = new string[] { };

                char[] charSplitData = new char[] { ';' };

                string productCode = "";
                string numUsers = "";
                string maxUsers = "";

                splitData = context.Split(charSplitData);

                // Fields past index 2 are ignored and missing ones stay "", so "P;5;10" gives
                // product P, 5 users and 10 max users, while "P" alone gives two empty counts.
                for (int y = 0; y < splitData.Length; y++)
                {
                    string field = splitData[y];

                    switch (y)
                    {
                        case 0:
                            productCode = field;
                            break;

                        case 1:
                            numUsers = field;
                            break;

                        case 2:
                            maxUsers = field;
                            break;
                    }
                }

                // A record is kept only if its product code is non-empty, which drops blank
                // records from stray separators.
                if (!string.IsNullOrEmpty(productCode))
                {
                    _LicenseList.Add(new LicenseList(productCode, numUsers, maxUsers, ""));
                }
            }
        }

        private void setAccessToList()
        {
            _AccessList = new List<AccessList>();

            for (int i = 0; i < _messageList.Count; i++)
            {
                string context = _messageList[i].context;

                string[] splitData = new string[] { };

                char[] charSplitData = new char[] { ';' };

                string productCode = "";
                string IpAddress = "";
                string userId = "";
                string accessTime = "";

                // For "A;B;C;D" the switch below sets IpAddress A, productCode B, userId C and
                // accessTime D; a fifth field would be ignored.
                splitData = context.Split(charSplitData);

                for (int y = 0; y < splitData.Length; y++)
                {
                    string field = splitData[y];

                    switch (y)
                    {
                        case 0:
                            IpAddress = field;
                            break;

                        case 1:
                            productCode = field;
                            break;

                        case 2:
                            userId = field;
                            break;

                        case 3:
                            accessTime = field;
                            break;
                    }
                }

                // Only records with a non-empty first field are kept.
                if (!string.IsNullOrEmpty(IpAddress))
                {
                    _AccessList.Add(new AccessList(IpAddress, productCode, userId, accessTime));
                }
            }
        }
        #endregion

        #region Common Function
        /// <summary>
        /// Returns the portno value from the config file, or 3737 if it is absent or empty; a
        /// non-numeric value such as "abc" makes Convert.ToInt32 throw inside the try, and the
        /// catch then returns 3737.
        /// </summary>
        public int getPortNumber()
        {
            string portNumber = _portNumber.ToString(); 

            try
            {
                // The path is built from the process's current working directory, not the
                // executable's folder, so launching from elsewhere falls back to the default port.
                string filePath = Directory.GetCurrentDirectory() + @"\BRIRITOR.Network.SocketServer.dll.config";

                portNumber = OpenKey(filePath, "portno");

                if (!string.IsNullOrEmpty(portNumber))
                {
                    return Convert.ToInt32(portNumber);
                }
                else
                {
                    portNumber = _portNumber.ToString();
                }
            }
            catch
            {
                portNumber = _portNumber.ToString();
            }

            return Convert.ToInt32(portNumber);
        }

        /// <summary>
        /// Returns the value attribute of the first appSettings child whose key attribute equals
        /// keyName; a child without a key attribute, such as a comment, is passed over. It returns ""
        /// when the file is missing, the key is absent, or any read or parse error occurs.
        /// </summary>
        private string OpenKey(string filePath, string keyName)
        {      
            string value = "";
            bool isSucces = false;

            try
            {
                if (!VerifyFile(filePath)) return "";
                // Clearing the resolver keeps Load from fetching external resources such as DTDs
                // referenced by the file.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(filePath);
                // Configuration nodeName
                XmlNode configNode = xmlDoc.SelectSingleNode("configuration/appSettings");

                // If the file has no configuration/appSettings node, configNode is null, the loop
                // throws, and the catch makes OpenKey return "".
                foreach (XmlNode xn in configNode.ChildNodes)
                {
                    if (xn.Attributes == null || xn.Attributes["key"] == null) continue;
                    if (xn.Attributes["key"].Value == keyName)
                    {
                        // A matching element without a value attribute throws here, and value
                        // stays "".
                        value = xn.Attributes["value"].Value;

                        isSucces = true;

                        break;
                    }
                }
            }
            catch (Exception)
            {

            }
            return value;
        }

        /// <summary>
        /// Returns false for an empty path or a file that does not exist, so OpenKey returns ""
        /// without attempting a load.
        /// </summary>
        private bool VerifyFile(string fileName)
        {
            if (fileName == "")
            {
                return false;
            }

            if (!File.Exists(fileName))
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
