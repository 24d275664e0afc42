/*
 * Defines a second Exception subclass with the same four forwarding constructors and no added
 * fields. It does not derive from InvalidRequestFileException, so a catch block for one of these
 * types does not catch the other.
 */
using System;
using System.Runtime.Serialization;

namespace BRIRITOR.License.LicenseFiles
{
    /// <summary>
    /// Summary description for InvalidRequestFileFormatException.
    /// </summary>
    public class InvalidRequestFileFormatException : Exception
    {
        public InvalidRequestFileFormatException()
        {
        }

        public InvalidRequestFileFormatException(string message)
            : base(message)
        {
        }

        protected InvalidRequestFileFormatException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }

        public InvalidRequestFileFormatException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
};
