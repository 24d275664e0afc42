using System;

namespace BRIRITOR.Common.OnlineProductStore.Common
{
    /// <summary>
    /// This exception is fired when an error occurs in a thread.
    /// </summary>
    public class ExecutionThreadException : Exception
    {
        /// <summary>
        /// Inner message of the exception.
        /// </summary>
        public string InnerMessage
        {
            // Never null here, since the only constructor passes the wrapped exception as
            // InnerException.
            get { return InnerException.Message; }
        }

        /// <summary>
        /// The message prefixes the wrapped error's text with a fixed line, so callers see both in
        /// one string.
        /// </summary>
        public ExecutionThreadException(Exception ex)
            : base("Operation fails with the following error:" + Environment.NewLine + ex.Message, ex)
        {

        }
    }
}
