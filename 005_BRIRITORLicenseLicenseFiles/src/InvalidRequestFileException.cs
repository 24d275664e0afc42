/*
 * Defines an Exception subclass that adds no data of its own. Its four constructors forward to
 * System.Exception, so a message and an inner exception are the only payload, and the protected
 * constructor restores both when the exception is deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace BRIRITOR.License.LicenseFiles
{
    /// <summary>
    /// Summary description for InvalidRequestFileException.
    /// </summary>
    public class InvalidRequestFileException : System.Exception
    {
        public InvalidRequestFileException()
        {
        }

        public InvalidRequestFileException(string message)
            : base(message)
        {
        }

        protected InvalidRequestFileException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }

        public InvalidRequestFileException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
}
