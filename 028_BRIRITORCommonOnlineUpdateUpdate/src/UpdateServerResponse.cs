/*
 * Wraps a WebResponse and its response stream so callers can pull the body in chunks with Read and
 * release both through Close or Dispose. The constructor opens the stream. Close nulls each field,
 * so repeated calls do nothing, and Read then returns null.
 */
using System;
using System.Net;
using System.IO;
using Jayrock.Json.Conversion;
using Jayrock.Json;

namespace BRIRITOR.Common.OnlineUpdate.UpdateCore
{
    /// <summary>
    /// 服务器响应
    /// </summary>
    public class UpdateServerResponse : MarshalByRefObject, IDisposable
    {
        private WebResponse _response;
        private Stream _stream;
        public UpdateServerResponse(WebResponse response)
        {
            _response = response;
            try
            {
                _stream = _response.GetResponseStream();
            }
            catch
            {
                // If opening the stream fails, the response is closed before the exception is
                // rethrown.
                _response.Close();
                _response = null;
                throw;
            }
        }

        ~UpdateServerResponse()
        {
            // The finalizer passes false, so it never calls Close.
            Dispose(false);
        }

        public void Close()
        {
            if (_stream != null)
            {
                try
                {
                    // Errors here are swallowed so the response below still gets closed.
                    _stream.Close();
                    _stream.Dispose();
                }
                catch
                {
                }
                _stream = null;
            }
            if (_response != null)
            {
                try
                {
                    _response.Close();
                }
                catch
                {
                }
                _response = null;
            }
        }

        public byte[] Read(int count)
        {
            if (_stream == null) return null;
            byte[] buffer = new byte[count];
            // One Read may return fewer bytes than asked, and 0 at end of stream gives an empty
            // array.
            int len = _stream.Read(buffer, 0, buffer.Length);
            if (len >= buffer.Length) return buffer;
            // For example, count 4096 with 1000 bytes read returns a 1000-byte copy.
            byte[] trimmedBuffer = new byte[len];
            Array.Copy(buffer, trimmedBuffer, trimmedBuffer.Length);
            return trimmedBuffer;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }         
    }
}
