// Stand-in for the EllaTor payment gateway that 021 (BRIRITOR.AddOn.EllaTor.TalmeTo.GatewayMgr)
// sends to: the ReqClientDataWs (bank payments) and StatutorySubmission (EPF, SOCSO, LHDN) SOAP 1.1
// services, over plain HTTP on 127.0.0.1. Not the real gateway: it knows one login, checks the
// encrypted user ID and password, decrypts and keeps uploaded files in memory, gives each upload a
// file reference (its records pending review, status "99") and answers status queries for it.
// Run: mono EllaTorGateway.exe <port> <organisationID> <userID> <password>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace EllaTorGateway
{
    public class Gateway : IDisposable
    {
        const string InvalidLogin = "Invalid Login Details";
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly byte[] IV = { 0x79, 0xF1, 0x0A, 0x01, 0x84, 0x4A, 0x0B, 0x27, 0xFF, 0x5B, 0x2D, 0x4E, 0x0E, 0xD3, 0x16, 0x3E };

        readonly HttpListener listener = new HttpListener();
        readonly string organisationID, userID, password;
        readonly Dictionary<int, List<Dictionary<string, string>>> files = new Dictionary<int, List<Dictionary<string, string>>>();
        int lastReference = 1000;

        public Gateway(int port, string organisationID, string userID, string password)
        {
            this.organisationID = organisationID;
            this.userID = userID;
            this.password = password;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose() { listener.Close(); }

        static void Main(string[] args)
        {
            using (new Gateway(int.Parse(args[0]), args[1], args[2], args[3]))
            {
                Console.WriteLine("EllaTor gateway stand-in on http://127.0.0.1:" + args[0] + "/ (Ctrl+C to stop)");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        // The gateway's own side of GatewayMgr's Common.EncryptPadModeZero: AES, key = organisation ID
        // cut or padded with 'X' to 32 characters, zero padding.
        public static string Decrypt(string cipherText, string organisationID)
        {
            string key = organisationID.Length >= 32 ? organisationID.Substring(0, 32) : organisationID.PadRight(32, 'X');
            using (var rijndael = new RijndaelManaged { Padding = PaddingMode.Zeros })
            using (var decryptor = rijndael.CreateDecryptor(Encoding.ASCII.GetBytes(key), IV))
            {
                byte[] cipher = Convert.FromBase64String(cipherText);
                byte[] plain = decryptor.TransformFinalBlock(cipher, 0, cipher.Length);
                return Encoding.ASCII.GetString(plain).TrimEnd('\0');
            }
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception ex) { Console.Error.WriteLine(ex); }
            }
        }

        void Answer(HttpListenerContext context)
        {
            XElement call = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
            XNamespace ns = call.Name.Namespace;
            var reply = new XElement(ns + (call.Name.LocalName + "Response"));
            int status = 200;
            lock (files)
            {
                switch (call.Name.LocalName)
                {
                    case "SendPaymentDataToMPG":
                    case "SendEpfTransactionsToMPG":
                    case "SendSocsoTransactionsToMPG":
                    case "SendLhdnTransactionsToMPG":
                        Upload(call, reply);
                        break;
                    case "GetPaymentStatusFromMPG":
                        PaymentStatus(call, reply);
                        break;
                    default:
                        status = 500;
                        reply = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"),
                            new XElement("faultstring", "Unknown method " + call.Name.LocalName));
                        break;
                }
            }
            byte[] body = Encoding.UTF8.GetBytes(new XDocument(new XElement(Soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", reply))).ToString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        static string Value(XElement call, string name)
        {
            XElement e = call.Elements().FirstOrDefault(x => x.Name.LocalName == name);
            return e == null ? null : e.Value;
        }

        bool LoggedIn(XElement call)
        {
            string org = Value(call, "organisationID");
            try
            {
                return org == organisationID && Decrypt(Value(call, "userID"), org) == userID
                    && Decrypt(Value(call, "password"), org) == password;
            }
            catch (FormatException) { return false; }
        }

        // Payment upload: result is the new file reference (0 on failure); statutory upload: result 0 is success.
        void Upload(XElement call, XElement reply)
        {
            XNamespace ns = call.Name.Namespace;
            bool payment = call.Name.LocalName == "SendPaymentDataToMPG";
            string error = "";
            var records = new List<Dictionary<string, string>>();
            if (!LoggedIn(call))
                error = InvalidLogin;
            else
            {
                XElement data = call.Elements().First(x => x.Name.LocalName == "uploadData");
                foreach (XElement item in data.Elements())
                    records.Add(item.Elements().ToDictionary(f => f.Name.LocalName, f => Decrypt(f.Value, organisationID)));
                if (records.Count == 0)
                    error = "No record in file.";
            }
            int result = payment ? 0 : (error == InvalidLogin ? 0 : 1);
            if (error == "")
            {
                foreach (var record in records)
                    record["TransactionStatus"] = "99";
                files[++lastReference] = records;
                result = payment ? lastReference : 0;
                Console.WriteLine("{0} file {1}: {2} record(s) from {3}", call.Name.LocalName, lastReference, records.Count, organisationID);
            }
            reply.Add(new XElement(ns + (call.Name.LocalName + "Result"), result), new XElement(ns + "ErrorDetails", error));
        }

        void PaymentStatus(XElement call, XElement reply)
        {
            XNamespace ns = call.Name.Namespace;
            List<Dictionary<string, string>> records;
            string fileStatus = "0", error = "";
            var result = new XElement(ns + "GetPaymentStatusFromMPGResult");
            if (!LoggedIn(call))
                error = InvalidLogin;
            else if (!files.TryGetValue(int.Parse(Value(call, "referenceID")), out records))
                error = "File reference " + Value(call, "referenceID") + " not found.";
            else
            {
                fileStatus = "1";
                foreach (var record in records)
                    result.Add(new XElement(ns + "UploadFormat",
                        record.Select(f => new XElement(ns + f.Key, f.Value))));
            }
            reply.Add(result, new XElement(ns + "fileStatus", fileStatus), new XElement(ns + "ErrorDetails", error));
        }
    }
}
