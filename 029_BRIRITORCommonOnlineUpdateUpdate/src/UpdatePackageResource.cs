using System;
using System.IO;
using System.Threading;

using BRIRITOR.Common.OnlineUpdate.UpdateCore;

namespace BRIRITOR.Common.OnlineUpdate.UpdateService {
    /// <summary>
    /// The resource GetResource hands out for an update package: its stream reads the package
    /// from the store, fetching it first for the client's serial number.
    /// </summary>
    class UpdatePackageResource : UpdateResource {
        readonly UpdatePackage _package;
        readonly string _sno;

        public UpdatePackageResource(UpdatePackage package, string sno) {
            _package = package;
            _sno = sno;
        }

        public override Stream OpenStream() {
            _package.Fetch(_sno);
            return new PackageStream(File.OpenRead(_package.Filepath));
        }

        /// <summary>
        /// A read-only, seekable stream over the stored file that accepts the ReadTimeout the
        /// client sets (a FileStream refuses it).
        /// </summary>
        class PackageStream : ResourceStream {
            readonly FileStream _file;
            int _readTimeout = Timeout.Infinite;

            public PackageStream(FileStream file) {
                _file = file;
            }

            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return true; } }
            public override bool CanWrite { get { return false; } }
            public override bool CanTimeout { get { return true; } }
            public override int ReadTimeout {
                get { return _readTimeout; }
                set { _readTimeout = value; }
            }
            public override long Length { get { return _file.Length; } }
            public override long Position {
                get { return _file.Position; }
                set { _file.Position = value; }
            }

            public override int Read(byte[] buffer, int offset, int count) {
                return _file.Read(buffer, offset, count);
            }
            public override long Seek(long offset, SeekOrigin origin) {
                return _file.Seek(offset, origin);
            }
            public override void Flush() {
            }
            public override void SetLength(long value) {
                throw new NotSupportedException();
            }
            public override void Write(byte[] buffer, int offset, int count) {
                throw new NotSupportedException();
            }
            protected override void Dispose(bool disposing) {
                if (disposing) {
                    _file.Dispose();
                }
                base.Dispose(disposing);
            }
        }
    }
}
