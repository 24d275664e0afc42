/*
 * Exception types for update failures: a checksum mismatch that carries the update's title and
 * file path, and a process failure that carries a ProcessErrorCode.
 */
using System;

namespace ClassicOnlineUpdater
{
    public class ChecksumErrorException : System.Exception
    {
        public string UpdateTitle { get { return _updateTitle; } }
        public string UpdateFilepath { get { return _updateFilepath; } }

        /// <summary>
        /// The message is fixed; the title and path are kept so a handler can report which package
        /// failed.
        /// </summary>
        public ChecksumErrorException(string updateTitle, string updateFilepath)
            :
            base("Update package appear to be corrupted.")
        {
            _updateTitle = updateTitle;
            _updateFilepath = updateFilepath;
        }

        private string _updateTitle;
        private string _updateFilepath;
    }

    public class ProcessErrorException : System.Exception
    {
        public ProcessErrorCode ErrorCode { get { return _errorCode; } }

        public ProcessErrorException(ProcessErrorCode errorCode, string message)
            : base(message)
        {
            _errorCode = errorCode;
        }

        private ProcessErrorCode _errorCode;
    }
}
