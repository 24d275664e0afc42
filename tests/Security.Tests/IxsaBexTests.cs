// 038_IxsaBex: the native guard that UFile's static constructor runs. The native library
// (BRIRITOR.License.IxsaBex_nat.dll) gets no stand-in: its check cannot be answered here.
using System;
using System.IO;
using BRIRITOR.License.IxsaBex;
using Xunit;

namespace Security.Tests
{
    public class IxsaBexTests
    {
        [Fact]
        public void NativeCheckHasNoLibraryToAnswerIt()
        {
            var file = new UFile();   // runs the extractor and the guard once
            string dir = Path.GetDirectoryName(typeof(UFile).Assembly.Location);
            Assert.False(File.Exists(Path.Combine(dir, "BRIRITOR.License.IxsaBex_nat.dll")));
            Assert.Throws<DllNotFoundException>(() => NativeModuleGuard.CheckModuleKey(typeof(UFile).Assembly.Location, 0));
            Assert.Throws<DllNotFoundException>(() => NativeModuleGuard.CheckModuleKeyFallback(typeof(UFile).Assembly.Location, 0));
            Assert.True(file.Save(new IxsaBexInfo()));
            Assert.Null(file.Get());
        }
    }
}
