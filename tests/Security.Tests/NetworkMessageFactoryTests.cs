// 004_BRIRITORNetworkMessageFactory: packs a message body (disk id, time, hash, content) encrypted.
using BRIRITOR.Network.MessageFactory;
using Xunit;

namespace Security.Tests
{
    public class NetworkMessageFactoryTests
    {
        // Packs a body by hand with the factory's own cipher and password, to forge a wrong hash.
        class Forger : NetworkMessageFactoryV3
        {
            public string Pack(string body) { return EncryptString(body, "MESSAGE_PASSWORD_PLACEHOLDER"); }
        }

        [Fact]
        public void PackedMessageUnpacksToItsContent()
        {
            var f = new NetworkMessageFactoryV3();
            string packed = f.PackageMessage("1|5|ACC, with comma");
            Assert.DoesNotContain("ACC", packed);
            Assert.Equal("1|5|ACC, with comma", f.UnPackageMessage(packed));
        }

        [Fact]
        public void MessageWithAWrongHashIsRefused()
        {
            string forged = new Forger().Pack("C:,202401010000,00-11,content");
            Assert.Throws<InvalidNetWorkMessageException>(() => new NetworkMessageFactoryV3().UnPackageMessage(forged));
        }
    }
}
