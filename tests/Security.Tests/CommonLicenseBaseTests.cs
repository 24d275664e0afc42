using System;
using BRIRITOR.Common.License.Base;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    public class CommonLicenseBaseTests
    {
        [Fact]
        public void GetHashChainsMd5OverEachCharacter()
        {
            // md5("b" + md5("a")) in lower-case hex
            Assert.Equal("ed66de503590a8c5aa0fbf1a164c8f8c", Utility.getHash("ab"));
            Assert.Equal("", Utility.getHash(""));
        }

        [Fact]
        public void RegistryHelpersSetReadAndRenameUnderHklm()
        {
            string root = @"SOFTWARE\SecurityTests-" + Guid.NewGuid().ToString("N");
            Registry.LocalMachine.CreateSubKey(root + @"\Old\Child").Dispose();
            try
            {
                Assert.True(Utility.IsRegistryKeyExist(root + @"\Old"));
                Assert.Null(Utility.GetRegistryValue(root + @"\Missing", "v"));
                Utility.SetRegistryValue(root + @"\Old", "v", "42");
                Assert.Equal("42", Utility.GetRegistryValue(root + @"\Old", "v"));

                using (RegistryKey parent = Registry.LocalMachine.OpenSubKey(root, true))
                    Assert.True(Utility.RenameSubKey(parent, "Old", "New"));
                Assert.False(Utility.IsRegistryKeyExist(root + @"\Old"));
                Assert.Equal("42", Utility.GetRegistryValue(root + @"\New", "v"));
                Assert.True(Utility.IsRegistryKeyExist(root + @"\New\Child"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(root, false);
            }
        }
    }
}
