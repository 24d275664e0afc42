using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WELTERIA.Core.Text.Json;

namespace WELTERIA.Core.Net
{
    public static class HttpClientExtension
    {
        /// <summary>
        /// Sends the body as JSON and reads the JSON answer; a status other than 2xx throws
        /// HttpRequestException.
        /// </summary>
        public static async Task<T> SendApplicationJsonAsync<T>(this HttpClient httpClient, HttpMethod method, string url, object body, CancellationToken cancellationToken)
        {
            using (var content = new StringContent(body.JsonSerializeToString(), Encoding.UTF8, "application/json"))
            using (var response = await httpClient.SendAsync(method, url, content, cancellationToken))
            {
                response.EnsureSuccessResponse();
                return (await response.Content.ReadAsStringAsync()).DeserializeTo<T>();
            }
        }

        public static Task<HttpResponseMessage> SendAsync(this HttpClient httpClient, HttpMethod method, string url, HttpContent content, CancellationToken cancellationToken) =>
            httpClient.SendAsync(new HttpRequestMessage(method, url) { Content = content }, cancellationToken);

        /// <summary>
        /// Returns once the headers are read, so the content can be streamed.
        /// </summary>
        public static Task<HttpResponseMessage> SendAsync(this HttpClient httpClient, HttpMethod method, string url, CancellationToken cancellationToken) =>
            httpClient.SendAsync(new HttpRequestMessage(method, url), HttpCompletionOption.ResponseHeadersRead, cancellationToken);

        public static HttpResponseMessage EnsureSuccessResponse(this HttpResponseMessage response) => response.EnsureSuccessStatusCode();

        /// <summary>
        /// The content stream; disposing it disposes the response.
        /// </summary>
        public static async Task<Stream> CreateFromResponseAsync(this HttpResponseMessage response) =>
            new ResponseStream(response, await response.Content.ReadAsStreamAsync());

        private class ResponseStream : Stream
        {
            private readonly HttpResponseMessage _response;
            private readonly Stream _stream;

            public ResponseStream(HttpResponseMessage response, Stream stream)
            {
                _response = response;
                _stream = stream;
            }

            public override bool CanRead => _stream.CanRead;
            public override bool CanSeek => _stream.CanSeek;
            public override bool CanWrite => false;
            public override long Length => _stream.Length;
            public override long Position { get => _stream.Position; set => _stream.Position = value; }
            public override void Flush() { }
            public override int Read(byte[] buffer, int offset, int count) => _stream.Read(buffer, offset, count);
            public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) => _stream.ReadAsync(buffer, offset, count, cancellationToken);
            public override long Seek(long offset, SeekOrigin origin) => _stream.Seek(offset, origin);
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _stream.Dispose();
                    _response.Dispose();
                }
                base.Dispose(disposing);
            }
        }
    }
}
