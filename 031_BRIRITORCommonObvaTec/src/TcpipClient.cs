/*
 * Sends ASCII text over a one-shot TCP connection and returns the first reply chunk as a string,
 * exposed to COM through a dual interface. Each call to GetStringFromServer records its outcome in
 * the status field, which GetStatus then reports as an integer. Failures also come back as
 * strings, so callers call GetStringFromServer first and GetStatus afterwards to tell a reply from
 * an error message.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Runtime.InteropServices;

namespace BRIRITOR.Common.ObvaTec
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]

    public interface ITcpipClient
    {
        string GetStringFromServer(string StrIP,Int32 IPort,string StrTextToSend);
        int GetStatus();
        
    }
    
    [ClassInterface(ClassInterfaceType.None),
    ProgId("BRIRITOR.Common.ObvaTec"),
    Guid("5DCCCC1B-F417-4688-B322-2AE443D9A461")]


    public class TcpipClient:ITcpipClient
    {
        /// <summary>
        /// Values are the integers GetStatus returns; NotStarted is the field's default until the
        /// first request finishes.
        /// </summary>
        enum Status
        {
            NotStarted = 0,
            Success = 1,
            Failed =2 ,
            InvalidIP = 3,
            ServiceNotStarted=4
        }

        Status status;

        public TcpipClient()
        {
            
        }

        public int GetStatus()
        {
            // Maps each member to its own numeric value, and any value outside the enum falls back
            // to 0.
            switch (status)
            {
                case Status.NotStarted:
                    return 0;
                case Status.Success:
                    return 1;
                case Status.Failed:
                    return 2;
                case Status.InvalidIP :
                    return 3;
                case Status.ServiceNotStarted :
                    return 4;
                default:
                    return 0;
            }
        }

        public string GetStringFromServer(string StrIP, Int32 IPort, string StrTextToSend)
        {
            // Receive is called once, so only the first chunk the socket delivers, at most 1024
            // bytes, becomes the reply.
            byte[] bytesReceived = new byte[1024];
            string strText = "";
            try
            {
                //Create Socket for Connection
                Socket sender = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                //Connect to the target 
                sender.Connect(StrIP, IPort);
                
                //Encoding it into ASCII character stream
                byte[] msg = System.Text.Encoding.ASCII.GetBytes(StrTextToSend);

                //Send Request
                sender.Send(msg);

                //Receieve Response
                int bytesRec = sender.Receive(bytesReceived);
                
                //Convert back from ASCII to string
                strText = System.Text.Encoding.ASCII.GetString(bytesReceived, 0, bytesRec);

                //Close Connections
                sender.Shutdown(SocketShutdown.Both);
                
                //Close Socket Object.
                sender.Close();
                // Reached only when connect, send, receive and close all finish without throwing.
                status = Status.Success;
            }
            catch (ArgumentNullException ane)
            {
                strText = "Error - ArgumentNullException: " + ane.ToString();
                status = Status.Failed;
            }
            catch (SocketException se)
            {
                strText = "Error - SocketException : " + se.ToString();
                // ErrorCode holds the WinSock code, where 10060 is a connection timeout and 10061
                // a refused connection.
                switch (se.ErrorCode)
                {
                    case 10060:
                        status = Status.InvalidIP;
                        break;
                    case 10061:
                        status = Status.ServiceNotStarted;
                        break;
                    default:
                        status = Status.Failed;
                        break;
                }
            }
            catch (Exception e)
            {
                strText = "Error - Unexpected exception : " + e.ToString();
                status = Status.Failed;
            }
            // After a failure this holds a prefix plus the exception's full ToString text.
            return strText; 
        }

    }
 }
