// 006_TelroRex: RSA string encryption and MD5 hashes.
using System;
using System.Security.Cryptography;
using System.Text;
using BRIRITOR.License.TelroRex;
using Xunit;

namespace Security.Tests
{
    public class TelroRexTests
    {
        [Fact]
        public void EncryptedStringDecryptsWithThePrivateKey()
        {
            var rsa = new RSACryptoServiceProvider(1024);
            string cipher = new EncryptionTool().EncryptString("2024-01-01 seats=5", 1024, rsa.ToXmlString(false));
            Assert.NotEqual("2024-01-01 seats=5", cipher);
            Assert.Equal("2024-01-01 seats=5", new DecryptionTool().DecryptString(cipher, 1024, rsa.ToXmlString(true)));
        }

        [Fact]
        public void HashValueIsTheMd5OfTheText()
        {
            byte[] md5 = MD5.Create().ComputeHash(Encoding.Default.GetBytes("request body"));
            string hex = BitConverter.ToString(md5).Replace("-", "");
            Assert.Equal(hex, new HashTool().GetHashValue("request body"), ignoreCase: true);
        }

        [Fact]
        public void UnknownCodesHaveNoRandomNumber()
        {
            Assert.Null(RandomNumber.GetProductRandomNumber("no-such-key"));
            Assert.Null(RandomNumber.GetProductCodeRandomNumber("NOPE"));
            Assert.Null(RandomNumber.GetProductSerialRandomNumber("000-XXX-00000"));
        }
    }
}
