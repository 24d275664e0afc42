using System;
using System.Net;
using System.Net.Sockets;
using BRIRITOR.AddOn.EllaTor.TalmeTo;
using EllaTorGateway;
using Xunit;
using Settings = BRIRITOR.AddOn.EllaTor.TalmeTo.Properties.Settings;

// 021 GatewayMgr against the stand-in gateway (stubs/EllaTorGateway), started per test on a free port.
public class EllaTorTests : IDisposable
{
    const string Org = "ORG1", User = "payroll", Password = "secret";
    readonly Gateway gateway;

    public EllaTorTests()
    {
        int port = FreePort();
        gateway = new Gateway(port, Org, User, Password);
        Settings.Default["ReqClientDataWsUrl"] = "http://127.0.0.1:" + port + "/ReqClientDataWs.asmx";
        Settings.Default["StatutorySubmissionUrl"] = "http://127.0.0.1:" + port + "/StatutorySubmission.asmx";
    }

    public void Dispose() { gateway.Dispose(); }

    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    static GatewayMgr PaymentBatch(string password)
    {
        var mgr = new GatewayMgr();
        mgr.IniEllaTorService("MULTIPLE_BANK", "20240131", Org, "5140123456", User, password);
        mgr.AddMultipleBankPayment("Ali", "2500.00", "5140123456", "MYBB", "", "8001234567", "CIMB", "", "Jan", Org, "TX1");
        mgr.AddMultipleBankPayment("Siti", "3100.00", "5140123456", "MYBB", "", "1234567890", "PUBB", "", "Jan", Org, "TX2");
        return mgr;
    }

    [Fact]
    public void PaymentBatchIsSentAndRecordStatusReadBack()
    {
        var mgr = PaymentBatch(Password);
        EllaTorReturn sent = mgr.Send();
        Assert.Equal("1", sent.FileStatus);

        EllaTorReturn status = mgr.GetTransactionStatus(sent.StatusCode, "TX2", Org, User, Password);
        Assert.Equal("1", status.FileStatus);
        Assert.Equal("99", status.StatusCode);
        Assert.StartsWith("Pending", status.RecordStatus);
    }

    [Fact]
    public void WrongLoginStopsPaymentSend()
    {
        EllaTorReturn sent = PaymentBatch("wrong").Send();
        Assert.Equal("3", sent.FileStatus);
        Assert.EndsWith("Invalid Login Details", sent.ErrorMessage);
    }

    [Fact]
    public void UnreachableGatewayGivesWebExceptionStatus()
    {
        Settings.Default["ReqClientDataWsUrl"] = "http://127.0.0.1:" + FreePort() + "/ReqClientDataWs.asmx";
        Assert.Equal("2", PaymentBatch(Password).Send().FileStatus);
    }

    [Theory]
    [InlineData("EPF")]
    [InlineData("SOCSO")]
    [InlineData("LHDN")]
    public void StatutoryReturnIsSent(string kind)
    {
        var mgr = new GatewayMgr();
        EllaTorStatutoryReturn sent;
        if (kind == "EPF")
        {
            mgr.StatutoryEpfInit("20240215", Org, User, Password, "EPF123", "01", "2024");
            Assert.True(mgr.StatutoryEpfAddRecord("Ali", "A", "900101015555", "11223344", "275.00", "325.00", "S01", "2500.00", "E1"));
            sent = mgr.StatutoryEpfSend();
        }
        else if (kind == "SOCSO")
        {
            mgr.StatutorySocsoInit("20240215", Org, User, Password, "SOC123", "01", "2024");
            Assert.True(mgr.StatutorySocsoAddRecord("Ali", "900101015555", "12.25", "43.15", "S1"));
            sent = mgr.StatutorySocsoSend();
        }
        else
        {
            mgr.StatutoryLhdnInit("20240215", Org, User, Password, "E1234567", "01", "2024");
            Assert.True(mgr.StatutoryLhdnAddRecord("Ali", "900101015555", "SG1234567", "120.00", "0.00", "1", "S01", "L1"));
            sent = mgr.StatutoryLhdnSend();
        }
        Assert.Equal(0, sent.Result);
        Assert.Equal("", sent.Message);
    }

    [Fact]
    public void StatutoryWrongLoginGivesLoginFailed()
    {
        var mgr = new GatewayMgr();
        mgr.StatutoryEpfInit("20240215", Org, User, "wrong", "EPF123", "01", "2024");
        mgr.StatutoryEpfAddRecord("Ali", "A", "900101015555", "11223344", "275.00", "325.00", "S01", "2500.00", "E1");
        Assert.Equal(-3, mgr.StatutoryEpfSend().Result);
    }

    [Fact]
    public void EmptyStatutoryBatchIsNotSent()
    {
        var mgr = new GatewayMgr();
        mgr.StatutoryEpfInit("20240215", Org, User, Password, "EPF123", "01", "2024");
        EllaTorStatutoryReturn sent = mgr.StatutoryEpfSend();
        Assert.Equal(-4, sent.Result);
        Assert.Equal("No EPF record added to send list.", sent.Message);
    }

    [Fact]
    public void UninitialisedManagerSendsNothing()
    {
        var mgr = new GatewayMgr();
        Assert.False(mgr.AddMultipleBankPayment("Ali", "1", "", "", "", "", "", "", "", "", "TX1"));
        Assert.Equal("File Not Ready To Send.", mgr.Send().ErrorMessage);
        Assert.Equal("Not initialized to send SOCSO.", mgr.StatutorySocsoSend().Message);
    }

    [Fact]
    public void BankNameComesFromBankcodeResource()
    {
        Assert.Equal("Maybank Berhad", Common.GetBankName("MYBB"));
    }
}
