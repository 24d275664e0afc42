using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using BRIRITOR.Common.RemotingLayer;
using Xunit;

namespace Security.Tests
{
    public interface IEchoService
    {
        string Echo(string text);
    }

    public class EchoService : MarshalByRefObject, IEchoService
    {
        public string Echo(string text)
        {
            return text + " from " + CallContext.GetData("ClientIPAddress");
        }
    }

    /// <summary>Runs 030's ServiceHost in its own application domain: client and server channels share the name "sage.tcp".</summary>
    public class EchoServerHost : MarshalByRefObject
    {
        public void Start(int port)
        {
            ServiceHost.EnableTcpChannel(port);
            ServiceHost.RegisterRemoteType(typeof(EchoService), "Echo");
            ServiceHost.Open();
        }
    }

    public class RemotingLayerTests
    {
        [Fact]
        public void EncryptedRemoteCallReachesTheServiceWithTheCallersAddress()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(EchoServerHost).Assembly.Location) };
            AppDomain serverDomain = AppDomain.CreateDomain("RemotingLayerServer", null, setup);
            try
            {
                EchoServerHost host = (EchoServerHost)serverDomain.CreateInstanceAndUnwrap(typeof(EchoServerHost).Assembly.FullName, typeof(EchoServerHost).FullName);
                host.Start(port);

                IEchoService echo = ChannelFactory.CreateChannel<IEchoService>("tcp://127.0.0.1:" + port + "/Echo");
                Assert.Equal("hello from 127.0.0.1", echo.Echo("hello"));
                Assert.Equal("again from 127.0.0.1", echo.Echo("again"));
            }
            finally
            {
                AppDomain.Unload(serverDomain);
            }
        }
    
        static TcpSocket.SocketState WaitWhileConnecting(TcpSocket socket)
        {
            for (int i = 0; i < 100 && socket.state != TcpSocket.SocketState.Connected && socket.state != TcpSocket.SocketState.Error; i++)
                System.Threading.Thread.Sleep(50);
            return socket.state;
        }

        [Fact]
        public void TcpSocketSendsAndReceivesAndReportsARefusedConnection()
        {
            TcpListener peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            int port = ((IPEndPoint)peer.LocalEndpoint).Port;
            try
            {
                TcpSocket socket = new TcpSocket { remoteHost = "127.0.0.1", remotePort = port };
                socket.Connect();
                using (TcpClient accepted = peer.AcceptTcpClient())
                {
                    Assert.Equal(TcpSocket.SocketState.Connected, WaitWhileConnecting(socket));
                    socket.SendData("ping");
                    byte[] buffer = new byte[16];
                    int count = accepted.GetStream().Read(buffer, 0, buffer.Length);
                    accepted.GetStream().Write(buffer, 0, count);
                    Assert.Equal("ping", socket.GetData());
                }
                socket.Close();
            }
            finally
            {
                peer.Stop();
            }

            TcpSocket refused = new TcpSocket { remoteHost = "127.0.0.1", remotePort = port };
            refused.Connect();
            Assert.Equal(TcpSocket.SocketState.Error, WaitWhileConnecting(refused));
            Assert.Equal(10061, refused.errorCode);
        }
    }
}
