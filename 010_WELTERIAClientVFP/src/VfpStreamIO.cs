/*
 * Adapts a stream IO service for VFP by turning each upload or download request into an action
 * object that can be polled. Init methods use the service's init operations; Bind methods use its
 * bind operations with a given streaming id. The source or sink can be a file, a string, a byte
 * array or Base64 text. Each action starts its work from its constructor through an async void
 * runner and reports only through properties: StreamingId once known, a completed flag set in
 * every outcome, a cancelled flag and an error message.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WELTERIA.Client.VFP
{
    /// <summary>
    /// This class is just an adapter for VFP, using it in the managed code!
    /// </summary>
    internal class VfpStreamIO : IVfpStreamIO
    {
        private readonly IStreamIO _streamIO;

        public VfpStreamIO(IStreamIO streamIO)
        {
            _streamIO = streamIO;
        }

        /// <summary>
        /// File.OpenRead runs before the action exists, so a missing file throws straight to the
        /// caller instead of being stored in Error.
        /// </summary>
        public IVfpStreamUpload InitUploadAsFile(string filepath) => new StreamUploadAction(_streamIO, File.OpenRead(filepath));

        /// <summary>
        /// Text is sent as UTF-8; GetBytes adds no byte order mark.
        /// </summary>
        public IVfpStreamUpload InitUploadAsString(string content) => new StreamUploadAction(_streamIO, new MemoryStream(Encoding.UTF8.GetBytes(content)));

        public IVfpStreamUpload InitUploadAsByteArray(byte[] bytes) => new StreamUploadAction(_streamIO, new MemoryStream(bytes));

        /// <summary>
        /// Invalid Base64 throws FormatException here, synchronously, before any upload starts.
        /// </summary>
        public IVfpStreamUpload InitUploadAsBase64String(string base64) => new StreamUploadAction(_streamIO, new MemoryStream(Convert.FromBase64String(base64)));

        public IVfpStreamUpload BindUploadAsFile(string streamingId, string filepath) => new StreamUploadAction(streamingId, _streamIO, File.OpenRead(filepath));

        public IVfpStreamUpload BindUploadAsString(string streamingId, string content) => new StreamUploadAction(streamingId, _streamIO, new MemoryStream(Encoding.UTF8.GetBytes(content)));

        public IVfpStreamUpload BindUploadAsByteArray(string streamingId, byte[] bytes) => new StreamUploadAction(streamingId, _streamIO, new MemoryStream(bytes));

        public IVfpStreamUpload BindUploadAsBase64String(string streamingId, string base64) => new StreamUploadAction(streamingId, _streamIO, new MemoryStream(Convert.FromBase64String(base64)));

        /// <summary>
        /// The lambda captures filepath so that this reader has the same delegate shape as the
        /// others.
        /// </summary>
        public IVfpStreamDownload InitDownloadAsFile(string filepath) => new StreamDownloadAction(_streamIO, (stream, cancellationToken) => ReadStreamAsFileAsync(stream, filepath, cancellationToken));

        public IVfpStreamDownload InitDownloadAsString() => new StreamDownloadAction(_streamIO, ReadStreamAsStringAsync);

        public IVfpStreamDownload InitDownloadAsByteArray() => new StreamDownloadAction(_streamIO, ReadStreamAsByteArrayAsync);

        public IVfpStreamDownload InitDownloadAsBase64String() => new StreamDownloadAction(_streamIO, ReadStreamAsBase64StringAsync);


        public IVfpStreamDownload BindDownloadAsFile(string streamingId, string filepath) => new StreamDownloadAction(streamingId, _streamIO, (stream, cancellationToken) => ReadStreamAsFileAsync(stream, filepath, cancellationToken));

        public IVfpStreamDownload BindDownloadAsString(string streamingId) => new StreamDownloadAction(streamingId, _streamIO, ReadStreamAsStringAsync);

        public IVfpStreamDownload BindDownloadAsByteArray(string streamingId) => new StreamDownloadAction(streamingId, _streamIO, ReadStreamAsByteArrayAsync);

        public IVfpStreamDownload BindDownloadAsBase64String(string streamingId) => new StreamDownloadAction(streamingId, _streamIO, ReadStreamAsBase64StringAsync);

        /// <summary>
        /// File.Create overwrites an existing file, and the path itself is returned as the
        /// downloaded content.
        /// </summary>
        private async Task<object> ReadStreamAsFileAsync(Stream stream, string filepath, CancellationToken cancellationToken)
        {
            using (var fileStream = File.Create(filepath))
            {
                // 81920 bytes is the usual CopyToAsync buffer size; the token lets a cancel stop
                // the copy.
                await stream.CopyToAsync(fileStream, 81920, cancellationToken);
                return filepath;
            }
        }

        private async Task<object> ReadStreamAsStringAsync(Stream stream, CancellationToken cancellationToken)
        {
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                // ReadToEndAsync gets no token, so a cancel cannot interrupt this read. Disposing
                // the reader also disposes the stream.
                return await reader.ReadToEndAsync();
            }
        }

        private async Task<object> ReadStreamAsByteArrayAsync(Stream stream, CancellationToken cancellationToken)
        {
            using (var memoryStream = new MemoryStream())
            {
                await stream.CopyToAsync(memoryStream, 81920, cancellationToken);
                // ToArray copies all buffered bytes, whatever the stream position is.
                return memoryStream.ToArray();
            }
        }

        private async Task<object> ReadStreamAsBase64StringAsync(Stream stream, CancellationToken cancellationToken)
        {
            using (var memoryStream = new MemoryStream())
            {
                await stream.CopyToAsync(memoryStream, 81920, cancellationToken);
                // Every 3 bytes become 4 characters, so 10 bytes give 16 characters with padding.
                return Convert.ToBase64String(memoryStream.ToArray());
            }
        }

        /// <summary>
        /// Upload action whose work starts as soon as it is constructed.
        /// </summary>
        private class StreamUploadAction : IVfpStreamUpload
        {
            /// <summary>
            /// Field initializers run before the constructor body, so the token already exists when
            /// the runner starts.
            /// </summary>
            private CancellationTokenSource _cancellationSource = new CancellationTokenSource();

            /// <summary>
            /// Stays null until the service returns the upload handle.
            /// </summary>
            public string StreamingId { get; private set; } = null;

            public bool IsUploadCompleted { get; private set; } = false;

            public bool IsCancelled { get; private set; } = false;

            public string Error { get; private set; } = null;

            public StreamUploadAction(IStreamIO streamIO, Stream streamToUpload)
            {
                // The runner runs synchronously up to its first incomplete await; the constructor
                // then returns while the upload continues.
                RunUploadTaskAsync(() => streamIO.InitUploadAsync(streamToUpload, true, _cancellationSource.Token), _cancellationSource.Token);
            }

            public StreamUploadAction(string streamingId, IStreamIO streamIO, Stream streamToUpload)
            {
                // The bind call is synchronous. Wrapping it in Task.FromResult lets both
                // constructors share the runner, and because it runs inside the runner's try, a
                // throw from it is stored in Error.
                RunUploadTaskAsync(() => Task.FromResult(streamIO.BindUploadStream(streamingId, streamToUpload, true, _cancellationSource.Token)), _cancellationSource.Token);
            }

            /// <summary>
            /// Sets IsCancelled through the registration only while the run is still in progress.
            /// </summary>
            public void Cancel()
            {
                _cancellationSource.Cancel();
            }

            /// <summary>
            /// No caller can await this async void method, so every exception must be caught here;
            /// errors are kept only as their message.
            /// </summary>
            private async void RunUploadTaskAsync(Func<Task<IStreamUpload>> getStreamUploadTask, CancellationToken cancellationToken)
            {
                try
                {
                    // The registration is disposed when this block ends, so a cancel after the
                    // upload has finished leaves IsCancelled false.
                    using (cancellationToken.Register(() => IsCancelled = true))
                    {
                        var streamUpload = await getStreamUploadTask();
                        StreamingId = streamUpload.StreamingId;
                        // If the awaited task ends faulted or cancelled, its exception goes to the
                        // catch below.
                        await streamUpload.UploadTask;
                    }
                }
                catch (Exception e)
                {
                    Error = e.Message;
                }
                finally
                {
                    // Set on success, failure and cancellation alike, so it marks the point where
                    // polling can stop.
                    IsUploadCompleted = true;
                }
            }
        }
        
        /// <summary>
        /// Download action that works like the upload action, with an extra reader delegate that
        /// turns the received stream into the result.
        /// </summary>
        private class StreamDownloadAction : IVfpStreamDownload
        {
            private CancellationTokenSource _cancellationSource = new CancellationTokenSource();

            public string StreamingId { get; protected set; } = null;

            /// <summary>
            /// Set only when the reader completes; it stays null after an error or a cancel.
            /// </summary>
            public object DownloadedContent { get; private set; } = null;

            public bool IsDownloadCompleted { get; protected set; } = false;

            public bool IsCancelled { get; protected set; } = false;

            public string Error { get; protected set; } = null;

            public StreamDownloadAction(IStreamIO streamIO, Func<Stream, CancellationToken, Task<object>> streamDownloadAction)
            {
                RunDownloadTaskAsync(() => streamIO.InitDownloadAsync(_cancellationSource.Token), streamDownloadAction, _cancellationSource.Token);
            }

            public StreamDownloadAction(string streamingId, IStreamIO streamIO, Func<Stream, CancellationToken, Task<object>> streamDownloadAction)
            {
                RunDownloadTaskAsync(() => Task.FromResult(streamIO.BindDownloadStream(streamingId, _cancellationSource.Token)), streamDownloadAction, _cancellationSource.Token);
            }

            public void Cancel()
            {
                _cancellationSource.Cancel();
            }

            private async void RunDownloadTaskAsync(Func<Task<IStreamDownload>> getStreamDownloadTask, Func<Stream, CancellationToken, Task<object>> streamDownloadAction, CancellationToken cancellationToken)
            {
                try
                {
                    using (cancellationToken.Register(() => IsCancelled = true))
                    {
                        var streamDownload = await getStreamDownloadTask();
                        this.StreamingId = streamDownload.StreamingId;
                        // The stream is disposed after the reader finishes or throws.
                        using (var stream = await streamDownload.DownloadTask)
                        {
                            // The same token goes to the reader, so a cancel can stop a copy in
                            // progress.
                            DownloadedContent = await streamDownloadAction(stream, cancellationToken);
                        }
                    }
                }
                catch (Exception e)
                {
                    Error = e.Message;
                }
                finally
                {
                    IsDownloadCompleted = true;
                }
            }
        }
    }
}
