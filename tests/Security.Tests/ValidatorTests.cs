// 039_BRIRITOR: Validate.SetKey accepts only a product key paired with its random number.
using BRIRITOR.License.Validator;
using Xunit;

namespace Security.Tests
{
    public class ValidatorTests
    {
        [Theory]
        [InlineData("unknown-key;some-secret")]
        [InlineData("no-separator")]
        public void KeyThatIsNotAPairGivesNoSecret(string key)
        {
            var v = new Validate();
            v.SetKey(key);
            Assert.Equal("", v.ToString());
        }
    }
}
