using System;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Serialization;

namespace BRIRITOR.Common.OnlineUpdate.UpdateCore
{
    /// <summary>
    /// A resource the update service hands to a client by reference (IUpdateService.GetResource);
    /// the client reads it through the stream OpenStream gives and disposes it when done.
    /// </summary>
    public abstract class UpdateResource : MarshalByRefObject, IDisposable
    {
        public abstract Stream OpenStream();

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Base of the streams OpenStream gives. Mono's Stream.Read does not mark its buffer
        /// [In, Out], so a read through a remoting proxy never fills the caller's buffer; a
        /// ResourceStream therefore reaches a remote client as a local stream that takes the bytes
        /// as the return value of ReadBytes.
        /// </summary>
        public abstract class ResourceStream : Stream
        {
            public byte[] ReadBytes(int count)
            {
                byte[] buffer = new byte[count];
                int read = Read(buffer, 0, count);
                if (read < count)
                    Array.Resize(ref buffer, read);
                return buffer;
            }

            public override ObjRef CreateObjRef(Type requestedType)
            {
                return new ResourceStreamObjRef(this, requestedType);
            }
        }

        [Serializable]
        private class ResourceStreamObjRef : ObjRef
        {
            public ResourceStreamObjRef(MarshalByRefObject o, Type requestedType)
                : base(o, requestedType)
            {
            }

            protected ResourceStreamObjRef(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.SetType(GetType());
            }

            public override object GetRealObject(StreamingContext context)
            {
                object obj = base.GetRealObject(context);
                return RemotingServices.IsTransparentProxy(obj) ? new ClientStream((ResourceStream)obj) : obj;
            }
        }

        /// <summary>
        /// The client's side of a remote ResourceStream.
        /// </summary>
        private class ClientStream : Stream
        {
            private ResourceStream _remote;

            public ClientStream(ResourceStream remote)
            {
                _remote = remote;
            }

            public override bool CanRead { get { return _remote.CanRead; } }
            public override bool CanSeek { get { return _remote.CanSeek; } }
            public override bool CanWrite { get { return false; } }
            public override bool CanTimeout { get { return _remote.CanTimeout; } }
            public override int ReadTimeout
            {
                get { return _remote.ReadTimeout; }
                set { _remote.ReadTimeout = value; }
            }
            public override long Length { get { return _remote.Length; } }
            public override long Position
            {
                get { return _remote.Position; }
                set { _remote.Position = value; }
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                byte[] data = _remote.ReadBytes(count);
                Buffer.BlockCopy(data, 0, buffer, offset, data.Length);
                return data.Length;
            }
            public override long Seek(long offset, SeekOrigin origin)
            {
                return _remote.Seek(offset, origin);
            }
            public override void Flush()
            {
            }
            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }
            public override void Write(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException();
            }
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    _remote.Dispose();
                base.Dispose(disposing);
            }
        }
    }
}
