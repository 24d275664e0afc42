// 020_BRIRITOR: email.emailSend sends through the mail host the code names, on the SMTP port.
// The test maps that host to 127.0.0.1 in /etc/hosts for the run and answers as a small SMTP peer.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Security.Tests
{
    public class EmailTests : IDisposable
    {
        const string HostsLine = "127.0.0.1 secure.mailvendor.example www.mailvendor.example # EmailTests";
        readonly string attachment = Path.Combine(Path.GetTempPath(), "email-" + Guid.NewGuid() + ".txt");

        public EmailTests()
        {
            File.AppendAllText("/etc/hosts", HostsLine + "\n");
            File.WriteAllText(attachment, "monthly report");
        }

        public void Dispose()
        {
            File.WriteAllLines("/etc/hosts", File.ReadAllLines("/etc/hosts").Where(l => l != HostsLine));
            File.Delete(attachment);
        }

        // Answers one SMTP session; rcptReply is the reply to RCPT TO. Returns what the client sent.
        static Thread Peer(TcpListener listener, string rcptReply, StringBuilder received)
        {
            var t = new Thread(() =>
            {
                using (var c = listener.AcceptTcpClient())
                using (var r = new StreamReader(c.GetStream()))
                using (var w = new StreamWriter(c.GetStream()) { NewLine = "\r\n", AutoFlush = true })
                {
                    w.WriteLine("220 peer ready");
                    string line;
                    bool data = false;
                    while ((line = r.ReadLine()) != null)
                    {
                        received.AppendLine(line);
                        if (data) { if (line == ".") { data = false; w.WriteLine("250 queued"); } continue; }
                        string verb = line.Split(' ')[0].ToUpperInvariant();
                        if (verb == "EHLO" || verb == "HELO" || verb == "MAIL") w.WriteLine("250 ok");
                        else if (verb == "RCPT") w.WriteLine(rcptReply);
                        else if (verb == "DATA") { data = true; w.WriteLine("354 go on"); }
                        else if (verb == "QUIT") { w.WriteLine("221 bye"); break; }
                        else w.WriteLine("500 what");
                    }
                }
            }) { IsBackground = true };
            t.Start();
            return t;
        }

        [Fact]
        public void MailIsSentToTheMailHostAndRefusalGivesZero()
        {
            var listener = new TcpListener(IPAddress.Loopback, 25);
            listener.Start();
            try
            {
                var mail = new BRIRITOR.email();
                Assert.Equal(1, mail.checkConnection());

                var sent = new StringBuilder();
                Thread peer = Peer(listener, "250 ok", sent);
                Assert.Equal(1, mail.emailSend("payroll@example.com", "boss@example.com", "March payslips", "see attached", attachment));
                peer.Join(10000);
                Assert.Contains("RCPT TO:<boss@example.com>", sent.ToString());
                Assert.Contains("March payslips", sent.ToString());
                Assert.Contains(Path.GetFileName(attachment), sent.ToString());

                Peer(listener, "550 no such user", new StringBuilder());
                Assert.Equal(0, mail.emailSend("payroll@example.com", "nobody@example.com", "s", "b", attachment));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
