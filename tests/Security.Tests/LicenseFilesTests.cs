using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using BRIRITOR.License.LicenseFiles;
using Xunit;

namespace Security.Tests
{
    // 005: the licence-file model.
    public class LicenseFilesTests
    {
        [Fact]
        public void CustomerInfoCrossesABinarySerializedMessage()
        {
            // The network licence server sends the customer as a BinaryFormatter message.
            CustomerInfo customer = new CustomerInfo { Name = "ACME", Email = "a@example.com", PurchaseFromPartner = "Partner" };
            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, customer);
            stream.Position = 0;
            CustomerInfo copy = (CustomerInfo)formatter.Deserialize(stream);
            Assert.Equal("ACME", copy.Name);
            Assert.Equal("a@example.com", copy.Email);
            Assert.Equal("Partner", copy.PurchaseFromPartner);
        }
    }
}
