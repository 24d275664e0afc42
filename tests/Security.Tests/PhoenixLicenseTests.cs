using System;
using System.Text;
using BRIRITOR.Common.License.Base;
using BRIRITOR.Phoenix.License;
using Xunit;

namespace Security.Tests
{
    public class PhoenixLicenseTests
    {
        static PhoenixLicense License(string sno, int users)
        {
            return new PhoenixLicense
            {
                SNO = sno, HWKey = "abc123", ProductCode = "PHX", NumberOfUsers = users,
                SageCoverEndDate = new DateTime(2030, 1, 31), LicenseExpiryDate = new DateTime(2031, 6, 30), ExtraProperties = "",
            };
        }

        [Fact]
        public void LicenseCodeVerifiesOnlyForTheDataItWasMadeFrom()
        {
            PhoenixLicense license = License("SN0001", 5);
            license.LicenseCode = PhoenixLicense.GenerateLicenseCode("SN0001", "ABC123", "2030-01-31", "5", "PHX", "", "");
            Assert.Matches("^[0-9A-F]{5}-[0-9A-F]{5}-[0-9A-F]{5}-[0-9A-F]{5}$", license.LicenseCode);
            Assert.True(license.VerifyLicenseCode());

            license.NumberOfUsers = 6;
            Assert.False(license.VerifyLicenseCode());

            PhoenixLicense moved = License("SN0001", 5);
            moved.LicenseCode = license.LicenseCode;
            moved.HWKey = "other";
            Assert.False(moved.VerifyLicenseCode());
            Assert.True(moved.VerifyLicenseCode("nothing", "abc123"));
        }

        [Fact]
        public void LicenseExpiryCountsOnlyForSerialsEndingInALetter()
        {
            Assert.Equal(PhoenixLicense.GenerateLicenseCode("SN1", "h", "2030-01-31", "1", "P", "2031-01-01", ""),
                         PhoenixLicense.GenerateLicenseCode("SN1", "h", "2030-01-31", "1", "P", "2032-01-01", ""));
            Assert.NotEqual(PhoenixLicense.GenerateLicenseCode("SNA", "h", "2030-01-31", "1", "P", "2031-01-01", ""),
                            PhoenixLicense.GenerateLicenseCode("SNA", "h", "2030-01-31", "1", "P", "2032-01-01", ""));
        }

        [Fact]
        public void LicenseCentralReplyFillsTheLicenseOrReportsItsError()
        {
            PhoenixLicense license = new PhoenixLicense();
            int customerId = license.InitByResultFromLS("{\"result\":1,\"license_info\":{\"license_code\":\"AAAAA-BBBBB-CCCCC-DDDDD\","
                + "\"concurrent_user\":\"3\",\"sno\":\"SN0001\",\"product_code\":\"PHX\",\"activation_code\":\"ACT\",\"cust_id\":\"77\","
                + "\"sc_expiry_date\":\"2030-01-31\",\"lc_expiry_date\":\"0000-00-00\",\"extra_properties\":\"x=1\"}}");
            Assert.Equal(77, customerId);
            Assert.Equal(3, license.NumberOfUsers);
            Assert.Equal("SN0001", license.SNO);
            Assert.Equal(new DateTime(2030, 1, 31), license.SageCoverEndDate);
            Assert.Equal(DateTime.MinValue, license.LicenseExpiryDate);
            Assert.Equal("x=1", license.ExtraProperties);

            Assert.Equal(-1, license.InitByResultFromLS("{\"result\":-1,\"error\":\"Serial not found\"}"));
            Assert.Equal("Serial not found", license.Remark);

            Assert.Equal((int)API.ErrorCode.ERROR_XML_CORRUPTED, license.InitByResultFromLS("not json"));
        }

        [Fact]
        public void LicenseItemXmlRoundTripsAndFamiliesFollowTheSkuMap()
        {
            PhoenixLicenseItem item = (PhoenixLicenseItem)License("SN0001", 4).GetLicenseItemBase();
            item.ProductCode = "SUBS9CABMY";
            item.ActivationCode = "aaa";
            PhoenixLicenseItem read = new PhoenixLicenseItem();
            read.Initialise(item.GetXML().OuterXml);
            Assert.Equal(4, read.NumberOfUser);
            Assert.Equal(new DateTime(2031, 6, 30), read.LicenseExpiryDate);
            Assert.True(read.IsDemoLicense());

            PhoenixLicenseItem billing = new PhoenixLicenseItem { ProductCode = "SUBS9CBILSG" };
            Assert.True(read.IsSupersetFamily(billing));
            Assert.False(billing.IsSupersetFamily(read));
            Assert.True(billing.IsSameFamily(new PhoenixLicenseItem { ProductCode = "SUBS9CBILMY" }));
            Assert.False(billing.IsSameFamily(new PhoenixLicenseItem { ProductCode = "UNKNOWN" }));
        }

        [Fact]
        public void MobileLicenseGroupTakesOnlyAReplyWhoseHashMatchesThisHardware()
        {
            string Reply(string hash) => "{\"result\":1,\"mobile_license_group\":{\"sno\":\"SN1\",\"hash_code\":\"" + hash + "\",\"license_array\":["
                + "{\"mobile_key\":\"MK-1\",\"remark\":\"trip\",\"checkout_date\":\"2030-01-02 03:04:05\",\"valid_till_date\":\"2030-01-09 03:04:05\"}]}}";

            PhoenixMobileLicenseGroup group = new PhoenixMobileLicenseGroup("PHX", "SN1", "hw1");
            Assert.Equal(-1001, group.InitFromLicenseCentralResult(Reply("forged")));
            Assert.Contains("hash code verification failed", group.Message);

            string hash = group.CalculateHashCode();
            Assert.Equal(1, group.InitFromLicenseCentralResult(Reply(hash)));
            Assert.Equal("trip", group.GetAllLicenseEntries()[0].Remark);
            Assert.Equal(-1001, new PhoenixMobileLicenseGroup("PHX", "SN1", "hw2").InitFromLicenseCentralResult(Reply(hash)));

            group.RemoveExpiredEntries(new DateTime(2030, 1, 10));
            Assert.Equal(0, group.MobileEntryCount);
        }

        static PhoenixMobileLicense Mobile(DateTime checkout, DateTime validTill)
        {
            return new PhoenixMobileLicense("MK-1", "PHX", "SN0001", "", "", checkout, validTill);
        }

        static int CacheError(string content, string hwKey)
        {
            return Assert.Throws<MobileLicenseException>(() => new PhoenixMobileLicense("MK-1").InitFromCacheContent(content, hwKey)).ErrorNumber;
        }

        [Fact]
        public void MobileLicenseCacheRoundTripsOnTheSameHardware()
        {
            DateTime checkout = DateTime.Today.AddDays(-1).AddHours(9);
            string content = Mobile(checkout, DateTime.Today.AddDays(5)).GenerateCacheContent(true, "hw1");

            PhoenixMobileLicense read = new PhoenixMobileLicense("MK-1");
            read.InitFromCacheContent(content, "hw1");
            Assert.Equal("SN0001", read.Sno);
            Assert.Equal("PHX", read.ProductCode);
            Assert.Equal(checkout, read.CheckoutDate);
        }

        [Fact]
        public void MobileLicenseCacheRefusesTamperingOtherHardwareAndExpiry()
        {
            string content = Mobile(DateTime.Today.AddDays(-1), DateTime.Today.AddDays(5)).GenerateCacheContent(true, "hw1");
            string json = Encoding.UTF8.GetString(Convert.FromBase64String(content));
            string tampered = Convert.ToBase64String(Encoding.UTF8.GetBytes(json.Replace("SN0001", "SN0002")));

            Assert.Equal(MobileLicenseException.ERRNO_HASH_CHECK_FAILED, CacheError(tampered, "hw1"));
            Assert.Equal(MobileLicenseException.ERRNO_HASH_CHECK_FAILED, CacheError(content, "hw2"));
            Assert.Equal(MobileLicenseException.ERRNO_CACHE_CORRUPTED, CacheError("bm90IGpzb24=", "hw1"));

            string expired = Mobile(DateTime.Today.AddDays(-9), DateTime.Today.AddDays(-2)).GenerateCacheContent(true, "hw1");
            Assert.Equal(MobileLicenseException.ERRNO_LICENSE_EXPIRED, CacheError(expired, "hw1"));
        }
    }
}
