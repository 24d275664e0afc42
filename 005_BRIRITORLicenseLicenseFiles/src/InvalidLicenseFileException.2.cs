/*
 * Adds a named exception type that a catch clause can match on its own. Each constructor simply
 * passes its arguments to the Exception base.
 */
using System;
using System.Runtime.Serialization;

namespace BRIRITOR.License.LicenseFiles
{
    public class InvalidLicenseFileException : Exception
    {
        public InvalidLicenseFileException()
        {
        }

        public InvalidLicenseFileException(String message)
            : base(message)
        {
        }

        /// <summary>
        /// Serialization constructor. The base restores message and inner exception, since this
        /// subclass declares nothing more.
        /// </summary>
        protected InvalidLicenseFileException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public InvalidLicenseFileException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
