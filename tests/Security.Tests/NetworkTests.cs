// 007_Network: the licence message wire form, "<type><separator><packed body>", and its fields.
using BRIRITOR.Network;
using Xunit;
using Msg = BRIRITOR.Network.NetworkMessage.LicenseNetworkMessage;

namespace Security.Tests
{
    public class NetworkTests
    {
        [Fact]
        public void SentMessageIsReadBackFieldByField()
        {
            string wire = LicenseNetworkMessagePacket.GenerateMessageForSending(Msg.SIGNIN_INFO,
                "2|5|ACC|1|vol1|MY|SN-1|3|1|0|hs|9.3|r1|r2|r3|alice|D20240131");
            var p = new LicenseNetworkMessagePacket(wire);
            Assert.Equal(Msg.SIGNIN_INFO, p.GetMessageType());
            Assert.Equal(2, p.GetNumberofLicenseUsed());
            Assert.Equal(5, p.GetMaxNumberOfLicense());
            Assert.Equal("ACC", p.GetProductCode());
            Assert.Equal("SN-1", p.GetProductSerialCode());
            Assert.Equal(3, p.GetLicenseType());
            Assert.Equal("alice", p.GetUserID());
            Assert.Equal("20240131", p.GetReleaseDate());
        }

        [Fact]
        public void ListBodiesAreKeptWhole()
        {
            string wire = LicenseNetworkMessagePacket.GenerateMessageForSending(Msg.LIST_ACCESS, "alice|bob");
            var p = new LicenseNetworkMessagePacket(wire);
            Assert.Equal("alice|bob", p.GetMessageContent());
            Assert.Equal("", p.GetProductCode());
        }

        [Fact]
        public void BadTypeOrFieldThrowsNetworkMessageException()
        {
            string wire = LicenseNetworkMessagePacket.GenerateMessageForSending(Msg.SIGNIN, "x|5");
            Assert.Throws<NetworkMessageException>(() => new LicenseNetworkMessagePacket(wire));
            string good = LicenseNetworkMessagePacket.GenerateMessageForSending(Msg.SIGNIN, "1|5");
            Assert.Throws<NetworkMessageException>(() => new LicenseNetworkMessagePacket("X" + good.Substring(1)));
        }
    }
}
