/*
 * Provides a COM-visible TCP client that sends license and demo requests to a server and reports
 * what comes back. Request methods first turn the release date into the DateOfRelease field and
 * then pass the address, message type and product fields to one of three senders. SendingMessages2
 * sends one request and returns the reply's message type. SendingMessages4 turns the reply into a
 * customer-info object. SendingMessages3 reads its inputs from fields stored by SetPara and feeds
 * each outcome into a rolling history, which checkConnectionStatus scores into connectionStatus.
 * The last reply content, the last payload sent and the last error are kept in fields and read
 * back through ToString, toSent and GetLastErrorMessage.
 */
#region Imports and others

using System;
using System.Collections.ObjectModel;
using System.Net.Sockets;
using System.Runtime.InteropServices;

#endregion Imports and others


namespace BRIRITOR.Network
{
    /// <summary>
    /// Exposed to COM under a fixed class id and ProgId, with no generated class interface, so
    /// late-bound callers reach it only through iSocketClient and its dispatch ids.
    /// </summary>
    [Guid("0C216A19-E1B7-4b05-86D3-4C516BDDC041")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("BRIRITOR.Network.SocketClient")]
    public class SocketClient:iSocketClient
    {
        #region Attribut
        /// <summary>
        /// Holds 1 for connected and 0 for not, as produced by checkConnectionStatus; it starts at
        /// 1, so GetConnectionStatus reports connected before any SendingMessages3 outcome has been
        /// recorded.
        /// </summary>
        private int connectionStatus = 1;/*True*/
        /// <summary>
        /// Rolling history of SendingMessages3 outcomes, appended or trimmed by buildResult and
        /// read newest-first by checkConnectionStatus; both of them lock on it.
        /// </summary>
        private System.Collections.ObjectModel.Collection<ConnectionBo> conBo = new System.Collections.ObjectModel.Collection<ConnectionBo>();

        /// <summary>
        /// Content part of the last reply parsed by SendingMessages2 or SendingMessages3; it stays
        /// empty until one of them parses a reply.
        /// </summary>
        private string serverResult = "";
        /// <summary>
        /// Last payload built by BuildTheProtocol, before GenerateMessageForSending wraps it; every
        /// sender overwrites it, even when the send later fails.
        /// </summary>
        private string _sendingMesages = "";
        private string lastErrorMessage = "";
        /// <summary>
        /// Release date as padded day, padded month and year, set by BuildDateOfRelease and
        /// appended to the end of every payload, so it must be set before BuildTheProtocol runs.
        /// </summary>
        private string DateOfRelease = "";

        /// <summary>
        /// StrIP through userName hold one request stored by SetPara, because SendingMessages3 runs
        /// as a thread start and takes no parameters.
        /// </summary>
        private string StrIP = "";
        private int IPort = 0;
        private NetworkMessage.LicenseNetworkMessage ID_Type;

        private string prodCode = "";
        private string serialKey = "";
        private string userName = "";
        private string version = "";

        /// <summary>
        /// Threads started by SignInServerByTimer; the two sign-out-by-timer methods abort every
        /// thread in the list before signing out.
        /// </summary>
        private System.Collections.ArrayList lstThread = new System.Collections.ArrayList();
        /// <summary>
        /// Started by DemoSignInByTimer with a 3000 ms interval and stopped by DemoSignOutByTimer.
        /// </summary>
        private System.Timers.Timer LocalTimerSummary = new System.Timers.Timer();

        /// <summary>
        /// Last customer info received; it is set by a successful deserialize in SendingMessages2
        /// or SendingMessages4 and by GetSageCoverInfo, and ShowSageCoverExpireDialog opens its
        /// form only when this is non-null.
        /// </summary>
        public BRIRITOR.License.LicenseFiles.CustomerInfo _customerInfo;

        /// <summary>
        /// Holds the fields that GetProductInformation picks by position out of a reply's content.
        /// </summary>
        public class ReceivedMessageBo
        {
            string _productCode;
            string _prosNumber;
            string _productGuid;
            int _isValid;
            DateTime _sageCoverExpireDate;

            public string productCode
            {
                get { return _productCode; }
                set { _productCode = value; }
            }
            public string ProductSNO
            {
                get { return _prosNumber; }
                set { _prosNumber = value; }
            }

            public string productGUID
            {
                get { return _productGuid; }
                set { _productGuid = value; }
            }
            public int isSageCoverValid
            {
                get { return _isValid; }
                set { _isValid = value; }
            }
            public DateTime SageCoverExpireDate
            {
                get { return _sageCoverExpireDate; }
                set { _sageCoverExpireDate = value; }
            }

        }
        /// <summary>
        /// One entry in the connection history: Status is 1 for an acknowledged request and 0
        /// otherwise, plus the time the entry was stamped.
        /// </summary>
        public class ConnectionBo
        {
            private int _status;
            public int Status
            {
                get { return _status; }
                set { _status = value; }
            }
            private DateTime _conDatetime;
            public DateTime ConnectionDatetime
            {
                get { return _conDatetime; }
                // The setter ignores the assigned value and stores the current time, so each
                // entry, including the copies made in buildResult, is stamped at the moment of
                // assignment.
                set { _conDatetime = DateTime.Now; }
            }
        }

        #endregion Attribut

        /// <summary>
        /// Day and month are padded to two digits and the year is not padded, so day 7 and month 3
        /// give 0703 followed by the year. An invalid date such as month 13 makes the DateTime
        /// constructor throw, so the calling request method throws before any socket opens.
        /// </summary>
        private void BuildDateOfRelease(int year,int month,int day)
        {
            DateTime aadatetime = new DateTime(year,month,day);          
            DateOfRelease = Convert.ToString(aadatetime.Day).PadLeft(2, '0') + Convert.ToString(aadatetime.Month).PadLeft(2, '0') + Convert.ToString(aadatetime.Year);
        }

        /// <param name="StrIP"> IP Address</param>
        /// <param name="IPort"> Port Number</param>
        public int GetAccesList(string StrIP, int IPort, string productCode, string Key, string versionID, int releaseDate_year, int releaseDate_month, int releaseDate_day)
        {
            BuildDateOfRelease(releaseDate_year, releaseDate_month, releaseDate_day);
            // Sends a fixed decoded string as the user field. The result comes straight from
            // SendingMessages2: the reply's message type as an int, 8 on a socket error, or 0 on
            // any other failure.
            return SendingMessages2(StrIP, IPort, NetworkMessage.LicenseNetworkMessage.CTR_GetAccessList, productCode, Key, versionID, Strings.DecodeBase64("QQBkAG0AaQBuAA=="));
        }
        public int GetLicenseList(string StrIP, int IPort, string productCode, string Key, string versionID, int releaseDate_year, int releaseDate_month, int releaseDate_day)
        {
            BuildDateOfRelease(releaseDate_year, releaseDate_month, releaseDate_day);
            return SendingMessages2(StrIP, IPort, NetworkMessage.LicenseNetworkMessage.CTR_GetLicenseList, productCode, Key, versionID, Strings.DecodeBase64("QQBkAG0AaQBuAA=="));
        }
        public int DemoInfo(string StrIP, int IPort, string productCode, string Key, string versionID, int releaseDate_year, int releaseDate_month, int releaseDate_day)
        {
            BuildDateOfRelease(releaseDate_year, releaseDate_month, releaseDate_day);
            // Sends an empty user name; the release date is still built first because the payload
            // always ends with it.
            return SendingMessages2(StrIP, IPort, NetworkMessage.LicenseNetworkMessage.DE_GetInfo, productCode, Key, versionID, "");
        }
        public int DemoSignIn(string StrIP, int IPort, string productCode, string Key, string versionID, string userID, int releaseDate_year, int releaseDate_month, int releaseDate_day)
        {
            BuildDateOfRelease(releaseDate_year, releaseDate_month, releaseDate_day);            
            return SendingMessages2(StrIP, IPort, NetworkMessage.LicenseNetworkMessage.DE_ConnectionRequest, productCode, Key, versionID, userID);
        }
        public int DemoSignOut(string StrIP, int IPort, string productCode, string Key, string versionID, string userID, int releaseDate_year, int releaseDate_month, int releaseDate_day)
        {
            BuildDateOfRelease(releaseDate_year, releaseDate_month, releaseDate_day);
            return SendingMessages2(StrIP, IPort, NetworkMessage.LicenseNetworkMessage.DE_DisconnectionRequest, productCode, Key, versionID, userID);
        }
        public void DemoSignInByTimer(string StrIP, int IPort, string productCode, string Key, string versionID, string userID, int releaseDate_year, int releaseDate_month, int releaseDate_day)
        {
            BuildDateOfRelease(releaseDate_year, releaseDate_month, releaseDate_day);
            // Only stores the request in fields for later use and starts the timer; no message is
            // sent here.
            SetPara(StrIP, IPort, NetworkMessage.LicenseNetworkMessage.DE_ConnectionRequest, productCode, Key, versionID, userID);
            LocalTimerSummary.Elapsed += new System.Timers.ElapsedEventHandler(LocalTimerSummary_Elapsed);
            LocalTimerSummary.Interval = 3000;
            LocalTimerSummary.Start();

        }
        public void DemoSignOutByTimer(string StrIP, int IPort, string productCode, string Key, string versionID, string userID, int releaseDate_year, int releaseDate_month, int releaseDate_day)
        {
            // Clears mCode, stops the timer and aborts the stored threads before the sign-out
            // request is sent, so no queued sign-in follows the sign-out.
            mCode.Clear();
            LocalTimerSummary.Stop();
            foreach (System.Threading.Thread td in lstThread)
            {
                td.Abort();
            }
            DemoSignOut(StrIP,IPort,productCode,Key,versionID,userID,releaseDate_year,releaseDate_month,releaseDate_day);
        }


        public int SignInServer(string StrIP, int IPort, string productCode, string Key, string versionID, string userID,int releaseDate_year,int releaseDate_month,int releaseDate_day)        
        {
            BuildDateOfRelease(releaseDate_year, releaseDate_month, releaseDate_day);
            return SendingMessages2(StrIP, IPort, NetworkMessage.LicenseNetworkMessage.TN_ConnectionRequest, productCode, Key, versionID, userID);
        }
        public void SignInServerByTimer(string StrIP, int IPort, string productCode, string Key, string versionID, string userID, int releaseDate_year, int releaseDate_month, int releaseDate_day)        
        {
            BuildDateOfRelease(releaseDate_year, releaseDate_month, releaseDate_day);
            // Stores the sign-in request in fields because the thread body SendingMessages3 reads
            // them from there.
            SetPara(StrIP, IPort, NetworkMessage.LicenseNetworkMessage.TN_ConnectionRequest, productCode, Key, versionID, userID);

            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(this.SendingMessages3));
            thread.Start();
            // Spins until the thread ends, then sleeps 30 seconds, so the caller returns only
            // after the request completes plus that delay; the finished thread is then added to
            // lstThread.
            do
            {
            } while (thread.IsAlive);
            System.Threading.Thread.Sleep(30000);

            lstThread.Add(thread);
        }

        private void LocalTimerSummary_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
        }

        public void SignOutServerByTimer(string StrIP, int IPort, string productCode, string Key, string versionID, string userID, int releaseDate_year, int releaseDate_month, int releaseDate_day)
        {
            // Mirrors DemoSignOutByTimer without the timer: it clears mCode and aborts the stored
            // threads, then sends the sign-out request through SignOutServer.
            mCode.Clear();
            foreach (System.Threading.Thread td in lstThread)
            {
                td.Abort();
            }
            SignOutServer(StrIP, IPort, productCode, Key, versionID, userID, releaseDate_year, releaseDate_month, releaseDate_day);


        }
        public int SignOutServer(string StrIP, int IPort, string productCode, string Key, string versionID, string userID, int releaseDate_year, int releaseDate_month, int releaseDate_day)
        {
            BuildDateOfRelease(releaseDate_year, releaseDate_month, releaseDate_day);
            return SendingMessages2(StrIP, IPort, NetworkMessage.LicenseNetworkMessage.TN_DisconnectionRequest, productCode, Key, versionID, userID);
        }

        /// <summary>
        /// Returns the text after the first occurrence of a fixed decoded token. The whole path is
        /// returned when the token is missing (-1) or sits at index 0, because only an index
        /// greater than 0 is cut.
        /// </summary>
        private string rightString(string path)
        {
            int fNameIndex = path.IndexOf(Strings.DecodeBase64("XAA="));
            string FileName = path;
            if (fNameIndex > 0)
            {
                FileName = path.Substring(fNameIndex+1);
            }
            return FileName;
           
        }
        public int GetProductInfo(string StrIP, int IPort, string productCode, string Key, string versionID, int releaseDate_year, int releaseDate_month, int releaseDate_day)
        {
            BuildDateOfRelease(releaseDate_year, releaseDate_month, releaseDate_day);
            // Sends a fixed decoded string as the user field and returns the reply's message type
            // as SendingMessages2 reports it.
            return SendingMessages2(StrIP, IPort, NetworkMessage.LicenseNetworkMessage.Licensed_GetInformation, productCode, Key, versionID, Strings.DecodeBase64("WAA="));
        }
        public int GetSageCoverInfo(string StrIP, int IPort, string productCode, string Key, string versionID, int releaseDate_year, int releaseDate_month, int releaseDate_day)
        {
            BuildDateOfRelease(releaseDate_year, releaseDate_month, releaseDate_day);
            
            // SendingMessages4 returns a freshly constructed CustomerInfo on any failure, and
            // _customerInfo is overwritten with that object too, so a failed call replaces earlier
            // data.
            BRIRITOR.License.LicenseFiles.CustomerInfo _customerInfo_ = new BRIRITOR.License.LicenseFiles.CustomerInfo();
            _customerInfo_ =  SendingMessages4(StrIP, IPort, NetworkMessage.LicenseNetworkMessage.TN_ConstractInfo, productCode, Key, versionID, Strings.DecodeBase64("WAA="));
            _customerInfo = _customerInfo_;
            // 1 means the returned info carries a non-empty Name; 0 covers both failures and
            // replies without a name.
            if (!string.IsNullOrEmpty(_customerInfo_.Name))
            {
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Builds the server date from the day, month and year arguments and opens the renew form
        /// only when an earlier call set _customerInfo. Any exception, including one from an
        /// invalid date, is swallowed, so the caller gets no signal.
        /// </summary>
        public void ShowSageCoverExpireDialog(string AppPath, string productCode, string versionID, string productName, string versionName,string SNO, int day, int month, int year)
        {
            try
            {
                string _AppPath = AppPath;
                DateTime _serverDateTime = new DateTime(year, month, day);
                if (_customerInfo != null)
                {
                    BRIRITOR.License.LicenseActivation.LicenseAct _Act = new BRIRITOR.License.LicenseActivation.LicenseAct();
                    _Act.ShowSageCoverRenewForm(_AppPath, versionID, productCode, false, productName, versionName, _customerInfo, SNO, _serverDateTime);
                }
                else
                {
                   
                }
            }
            catch (Exception)
            { }
        }
        private void SetPara(string Ip, int Port, NetworkMessage.LicenseNetworkMessage msgId, string _productCode, string snoNo, string _versionID, string _userName)
        {
            StrIP = Ip;
            IPort = Port;
            ID_Type = msgId;
            prodCode = _productCode;
            serialKey = snoNo;
            version = _versionID;
            userName = _userName;

        }
        /// <summary>
        /// List of ints that the two sign-out-by-timer methods clear.
        /// </summary>
        private System.Collections.Generic.List<int> mCode = new System.Collections.Generic.List<int>();
        /// <summary>
        /// Sends the request stored by SetPara and records 1 when the reply type is any of the
        /// three connection acknowledgements, or 0 for any other type. Exceptions also record 0 and
        /// keep their message in lastErrorMessage.
        /// </summary>
        private void SendingMessages3()
        {
            
            // A single Receive into 1024 bytes reads at most that much, so a longer reply, or one
            // split across TCP segments, is only partly parsed.
            Byte[] bytesReceived = new Byte[1024];
            string ReceiveResult = "";
            int _resultValue = 0;
            try
            {

                Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Connect to the remote endpoint.
                
                s.Connect(StrIP, IPort);
                //Build the protocol
                _sendingMesages = BuildTheProtocol(prodCode, serialKey, version, userName);
                string aaMsg = LicenseNetworkMessagePacket.GenerateMessageForSending(ID_Type, _sendingMesages);
                // ASCII encoding replaces any non-ASCII character in the product fields with '?',
                // so such values reach the server altered.
                byte[] Msg = System.Text.Encoding.ASCII.GetBytes(aaMsg);
                int byteSent = s.Send(Msg);

                int byteReceibed = s.Receive(bytesReceived);
                ReceiveResult = System.Text.Encoding.ASCII.GetString(bytesReceived, 0, byteReceibed);

                s.Shutdown(SocketShutdown.Both);
                s.Close();

                LicenseNetworkMessagePacket serverReceivedMsg = new LicenseNetworkMessagePacket(ReceiveResult);
                serverResult = serverReceivedMsg.GetMessageContent();
                NetworkMessage.LicenseNetworkMessage ServeAckStatus = serverReceivedMsg.GetMessageType();
                int _netMessageResult = 0;
                switch (ServeAckStatus)
                {
                    case NetworkMessage.LicenseNetworkMessage.TN_ConnectionAck:
                        _netMessageResult = 1;
                        break;
                    case NetworkMessage.LicenseNetworkMessage.CTR_ConnectionAck:
                        _netMessageResult = 1;
                        break;
                    case NetworkMessage.LicenseNetworkMessage.DE_ConnectionAck:
                        _netMessageResult = 1;
                        break;
                }
                _resultValue = _netMessageResult;


            }
            catch (SocketException ex)
            {

                lastErrorMessage = ex.Message.ToString();
                _resultValue = 0;
            }
            catch (Exception ex)
            {
            
                lastErrorMessage = ex.Message.ToString();
                _resultValue = 0;
            }
            // Runs after success and failure alike, so every attempt adds one history entry and
            // rescores connectionStatus.
            buildResult(_resultValue);
        }
        /// <summary>
        /// Passes when from minus to has no whole days or hours and at most 5 whole minutes. For
        /// example, 5 min 30 s gives Minutes 5 and true, 6 min gives false and 1 h gives false. A
        /// negative span has negative parts, so it passes.
        /// </summary>
        private bool checkConnectionTime(DateTime _datetimeFrom, DateTime _datetimeTo)
        {
            TimeSpan intervalTime = _datetimeFrom.Subtract(_datetimeTo);
            if (intervalTime.Days > 0)
            {
                return false;
            }
            if (intervalTime.Hours  > 0)
            {
                return false;
            }
            if (intervalTime.Minutes > 5)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Walks the history from the newest entry backwards. order reaches 5 on the fifth entry
        /// and breaks, so at most five entries are checked. An entry with Status 0, or one older
        /// than checkConnectionTime allows, counts as a failure. The method returns 0 only when
        /// failureCount exceeds 4, meaning all five checked entries failed, or when the history is
        /// empty. With three entries, all failed, failureCount is 3 and the result is 1.
        /// </summary>
        private int checkConnectionStatus()
        {
            int conCount = this.conBo.Count;
            int failureCount = 0;
            int order = 1;
            if (conCount == 0)
            { return 0; }
            lock (conBo)
            {
                for (int i = conCount-1; i > -1; i--)
                {
                    if (conBo[i].Status == 0)
                    {
                        failureCount++;
                    }
                    else
                    {
                        if(!checkConnectionTime(DateTime.Now,conBo[i].ConnectionDatetime))
                        {
                            failureCount++;
                        }
                    }
                    if (order > 4)
                        break;
                    order++;
                }
                if (failureCount > 4)
                { return 0; }
            }
            return 1;
        }
        /// <summary>
        /// While the history holds 50 or fewer entries, the outcome is appended. At 51 entries the
        /// history is replaced by copies of entries 47, 48 and 49 and the current outcome is not
        /// added. The copies get fresh timestamps through the setter, and with three entries
        /// checkConnectionStatus then returns 1.
        /// </summary>
        private void buildResult(int _status)
        {
            int minLength = 50;
            lock (conBo)
            {
                if (conBo.Count > minLength)
                {
                    Collection<ConnectionBo> _tmpConnectionObject = new Collection<ConnectionBo>();
                    for (int _index = minLength-3; _index < minLength; _index++)
                    {
                        _tmpConnectionObject.Add(new ConnectionBo()
                        {
                            Status = conBo[_index].Status,
                            ConnectionDatetime = conBo[_index].ConnectionDatetime

                        });
                    }
                    conBo = _tmpConnectionObject;
                }
                else
                {
                    conBo.Add(new ConnectionBo()
                    {
                        Status = _status,
                        ConnectionDatetime = DateTime.Now
                    });
                }
            }
            // Rescored outside the lock; checkConnectionStatus takes the same lock itself.
            this.connectionStatus = this.checkConnectionStatus();
        }
        /// <returns> 1: Connection True; 0: Connection False</returns>
        public int GetConnectionStatus()
        {
                return this.connectionStatus;
        }
        /// <returns> Last Error  Message</returns>
        public string GetLastErrorMessage
        {
            get { return lastErrorMessage; }
        }
        /// <summary>
        /// Sends one request and, for TN_ConstractInfo, binary-deserializes the reply into
        /// CustomerInfo. Other message types, a null result and any exception return a freshly
        /// constructed CustomerInfo; errors only set lastErrorMessage.
        /// </summary>
        private BRIRITOR.License.LicenseFiles.CustomerInfo SendingMessages4(string StrIP, int IPort, NetworkMessage.LicenseNetworkMessage ID_Type, string prodCode, string snoNo, string version, string userName)
        {
         
            Byte[] bytesReceived = new Byte[1024];
            BRIRITOR.License.LicenseFiles.CustomerInfo _cusInfo = new BRIRITOR.License.LicenseFiles.CustomerInfo();
            try
            {
                Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Connect to the remote endpoint.
                s.Connect(StrIP, IPort);
                //Build the protocol
                _sendingMesages = BuildTheProtocol(prodCode, snoNo, version, userName);
                string aaMsg = LicenseNetworkMessagePacket.GenerateMessageForSending(ID_Type, _sendingMesages);
                byte[] Msg = System.Text.Encoding.ASCII.GetBytes(aaMsg);
                int byteSent = s.Send(Msg);

                int byteReceibed = s.Receive(bytesReceived);
                if (ID_Type == NetworkMessage.LicenseNetworkMessage.TN_ConstractInfo)
                {
                    Serialization aaa = new Serialization();

                   // Deserializes the whole 1024-byte buffer, not just the byteReceibed bytes
                   // actually read.
                   object obDe = aaa.BinaryDeSerialize(bytesReceived);
                   if (obDe != null)
                   {
                       _customerInfo = (BRIRITOR.License.LicenseFiles.CustomerInfo)obDe;
                        _cusInfo = (BRIRITOR.License.LicenseFiles.CustomerInfo)obDe;
                   }
                
                }
                
            }
            catch (Exception ex)
            {
            	
                lastErrorMessage = ex.Message.ToString();
            }
            return _cusInfo;
        }    

        /// <summary>
        /// For TN_ConstractInfo it returns 1 after a non-null deserialize and 0 otherwise. For
        /// every other type it returns the reply's message type cast to int, which the public
        /// request methods pass straight to COM callers. A SocketException gives 8 and any other
        /// exception gives 0.
        /// </summary>
        private int SendingMessages2(string StrIP, int IPort, NetworkMessage.LicenseNetworkMessage ID_Type, string prodCode, string snoNo, string version, string userName)
        {
            Byte[] bytesReceived = new Byte[1024];
            
            string ReceiveResult = "";

            try
            {
                Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Connect to the remote endpoint.
                s.Connect(StrIP, IPort);
                //Build the protocol
                _sendingMesages = BuildTheProtocol(prodCode, snoNo, version, userName);
                string aaMsg = LicenseNetworkMessagePacket.GenerateMessageForSending(ID_Type, _sendingMesages);
                byte[] Msg = System.Text.Encoding.ASCII.GetBytes(aaMsg);
                int byteSent = s.Send(Msg);

                int byteReceibed = s.Receive(bytesReceived);
                if (ID_Type == NetworkMessage.LicenseNetworkMessage.TN_ConstractInfo)
                {
                    Serialization aaa = new Serialization();

                   object obDe = aaa.BinaryDeSerialize(bytesReceived);
                   if (obDe != null)
                   {
                        _customerInfo = (BRIRITOR.License.LicenseFiles.CustomerInfo)obDe;
                        return 1;
                   }
                }
                else
                {
                
                    // Only the received bytes are decoded, so stale bytes past byteReceibed in the
                    // buffer do not reach the parser.
                    ReceiveResult = System.Text.Encoding.ASCII.GetString(bytesReceived, 0, byteReceibed);

                    s.Shutdown(SocketShutdown.Both);
                    s.Close();

                    LicenseNetworkMessagePacket serverReceivedMsg = new LicenseNetworkMessagePacket(ReceiveResult);
                    serverResult = serverReceivedMsg.GetMessageContent();
                    NetworkMessage.LicenseNetworkMessage ServeAckStatus = serverReceivedMsg.GetMessageType();

                    return (int)ServeAckStatus;
                }
                
            }
            
            catch (SocketException ex)
            {
                lastErrorMessage = ex.Message.ToString();
                return 8;
            }
            catch (Exception ex)
            {
                lastErrorMessage = ex.Message.ToString();
                return 0;
            }
            
            return 0;
        }
        /// <summary>
        /// Joins fixed decoded tokens with the inputs, all separated by the same repeated decoded
        /// token. Counting from zero, the product code lands in field 2, the serial key in 10, the
        /// version in 11 and processName in 15. Field 16 is a decoded token followed by
        /// DateOfRelease, so a payload built before BuildDateOfRelease carries the previous or
        /// empty date.
        /// </summary>
        private string BuildTheProtocol(string prodCode, string snoNo, string version, string processName)
        {
            System.Text.StringBuilder sMsg = new System.Text.StringBuilder();
            sMsg.Append(Strings.DecodeBase64("MAA="));
            sMsg.Append(Strings.DecodeBase64("fAA="));
            sMsg.Append(Strings.DecodeBase64("MAA="));
            sMsg.Append(Strings.DecodeBase64("fAA="));
            sMsg.Append(prodCode);
            sMsg.Append(Strings.DecodeBase64("fAA="));
            sMsg.Append(Strings.DecodeBase64("MAA="));
            sMsg.Append(Strings.DecodeBase64("fAA="));
            sMsg.Append(Strings.DecodeBase64("SAA="));
            sMsg.Append(Strings.DecodeBase64("fAA="));
            sMsg.Append(Strings.DecodeBase64("QwA="));
            sMsg.Append(Strings.DecodeBase64("fAA="));
            sMsg.Append(Strings.DecodeBase64("UwA="));
            sMsg.Append(Strings.DecodeBase64("fAA="));
            sMsg.Append(Strings.DecodeBase64("MAA="));
            sMsg.Append(Strings.DecodeBase64("fAA="));
            sMsg.Append(Strings.DecodeBase64("MAA="));
            sMsg.Append(Strings.DecodeBase64("fAA="));
            sMsg.Append(Strings.DecodeBase64("MAA="));
            sMsg.Append(Strings.DecodeBase64("fAA="));
            sMsg.Append(snoNo);
            sMsg.Append(Strings.DecodeBase64("fAA="));
            sMsg.Append(version);
            sMsg.Append(Strings.DecodeBase64("fAA="));
            sMsg.Append(Strings.DecodeBase64("WAA="));
            sMsg.Append(Strings.DecodeBase64("fAA="));
            sMsg.Append(Strings.DecodeBase64("WAA="));
            sMsg.Append(Strings.DecodeBase64("fAA="));
            sMsg.Append(Strings.DecodeBase64("WAA="));
            sMsg.Append(Strings.DecodeBase64("fAA="));
            sMsg.Append(processName);
            sMsg.Append(Strings.DecodeBase64("fAA="));
            sMsg.Append(string.Concat(Strings.DecodeBase64("XgA="), DateOfRelease));
            return sMsg.ToString();
        }
        /// <summary>
        /// Overrides object.ToString and is exposed as dispatch id 7; it returns the last reply
        /// content, which stays empty until a reply is parsed.
        /// </summary>
        public override string ToString()
        {
            return serverResult;
        }
        public string toSent()
        {
            // Returns the last payload BuildTheProtocol produced, before packet wrapping.
            return _sendingMesages;
        }
        public ReceivedMessageBo GetProductInformation(string _messageContent)
        {
            ReceivedMessageBo mess = new ReceivedMessageBo();
            string productInfo = _messageContent;
            // Split replaces this 17-slot array, so its size has no effect on how many fields are
            // read.
            string[] productProtocol = new string[17];
            productProtocol = productInfo.Split('|');
            int index = 0;
            // Copies fields by zero-based position: 2 code, 6 serial, 15 validity, 16 GUID, 17
            // expiry. For "a|b|c", index 2 is "c", so productCode becomes "c" and the rest keep
            // their defaults. An empty or non-numeric field 15, or an unparsable field 17, makes
            // Convert throw.
            foreach (string prod in productProtocol)
            {
                switch (index)
                {
                    case 2:
                        mess.productCode = prod;
                        break;
                    case 6:
                        mess.ProductSNO = prod;
                        break;
                    case 15:
                        mess.isSageCoverValid = Convert.ToInt32(prod);
                        break;
                    case 16:
                        mess.productGUID = prod;
                        break;
                    case 17:
                        mess.SageCoverExpireDate = Convert.ToDateTime(prod);
                        break;
                }
                index = index + 1;
            }
            return mess;
        }
    }

    /// <summary>
    /// Dispatch-only COM interface; late-bound callers bind to these DispId numbers, so renumbering
    /// them breaks existing callers.
    /// </summary>
    [Guid("69C85C8D-DBEB-4d85-83A7-7E5077AD11BA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface iSocketClient
    {
        [DispId(1)]
        int SignInServer(string StrIP, int IPort, string productCode, string Key, string versionID, string userID, int releaseDate_year, int releaseDate_month, int releaseDate_day);
        [DispId(2)]
        int SignOutServer(string StrIP, int IPort, string productCode, string Key, string versionID, string userID, int releaseDate_year, int releaseDate_month, int releaseDate_day);
        [DispId(3)]
        int GetProductInfo(string StrIP, int IPort, string productCode, string Key, string versionID, int releaseDate_year, int releaseDate_month, int releaseDate_day);
        [DispId(4)]
        int DemoInfo(string StrIP, int IPort, string productCode, string Key, string versionID, int releaseDate_year, int releaseDate_month, int releaseDate_day);
        [DispId(5)]
        int DemoSignIn(string StrIP, int IPort, string productCode, string Key, string versionID, string userID, int releaseDate_year, int releaseDate_month, int releaseDate_day);
        [DispId(6)]
        int DemoSignOut(string StrIP, int IPort, string productCode, string Key, string versionID, string userID, int releaseDate_year, int releaseDate_month, int releaseDate_day);
        [DispId(7)]
        string ToString();
        [DispId(8)]
        int GetConnectionStatus();
        [DispId(9)]
        void SignInServerByTimer(string StrIP, int IPort, string productCode, string Key, string versionID, string userID, int releaseDate_year, int releaseDate_month, int releaseDate_day);
        [DispId(10)]
        void SignOutServerByTimer(string StrIP, int IPort, string productCode, string Key, string versionID, string userID, int releaseDate_year, int releaseDate_month, int releaseDate_day);
        [DispId(11)]
        void DemoSignInByTimer(string StrIP, int IPort, string productCode, string Key, string versionID, string userID, int releaseDate_year, int releaseDate_month, int releaseDate_day);
        [DispId(12)]
        void DemoSignOutByTimer(string StrIP, int IPort, string productCode, string Key, string versionID, string userID, int releaseDate_year, int releaseDate_month, int releaseDate_day);
        [DispId(13)]
        int GetSageCoverInfo(string StrIP, int IPort, string productCode, string Key, string versionID, int releaseDate_year, int releaseDate_month, int releaseDate_day);
        [DispId(14)]
        void ShowSageCoverExpireDialog(string AppPath, string productCode, string versionID, string productName, string versionName, string SNO, int day, int month, int year);
    }
}
