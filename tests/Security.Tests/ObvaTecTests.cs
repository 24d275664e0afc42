// 031_BRIRITORCommonObvaTec: TcpipClient sends a text over TCP and returns the peer's reply.
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BRIRITOR.Common.ObvaTec;
using Xunit;

namespace Security.Tests
{
    public class ObvaTecTests
    {
        [Fact]
        public void ReplyOfAnEchoPeerIsReturned()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var echo = new Thread(() =>
            {
                using (var c = listener.AcceptTcpClient())
                {
                    var buf = new byte[1024];
                    int n = c.GetStream().Read(buf, 0, buf.Length);
                    c.GetStream().Write(buf, 0, n);
                }
            }) { IsBackground = true };
            echo.Start();
            try
            {
                var client = new TcpipClient();
                Assert.Equal(0, client.GetStatus());
                Assert.Equal("GETSTATUS 42", client.GetStringFromServer("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, "GETSTATUS 42"));
                Assert.Equal(1, client.GetStatus());
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void ClosedPortReportsServiceNotStarted()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var client = new TcpipClient();
            Assert.StartsWith("Error - SocketException", client.GetStringFromServer("127.0.0.1", port, "hi"));
            Assert.Equal(4, client.GetStatus());
        }
    }
}
