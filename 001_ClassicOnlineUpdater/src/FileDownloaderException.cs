/*
 * Exception that carries a FileDownloaderError value with its message, so a catch block can
 * inspect Error instead of parsing text.
 */
using System;

namespace ClassicOnlineUpdater
{
    public class FileDownloaderException : Exception
    {
        public FileDownloaderError Error
        {
            get { return _error; }
        }

        public FileDownloaderException(FileDownloaderError error, string message)
            : base(message)
        {
            _error = error;
        }

        private FileDownloaderError _error;
    }
}
