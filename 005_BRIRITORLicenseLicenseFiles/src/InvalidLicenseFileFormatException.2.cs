/*
 * Supplies a separate exception type for this case, so handlers can catch it without catching
 * every Exception. The constructors only forward to the base.
 */
using System;
using System.Runtime.Serialization;

namespace BRIRITOR.License.LicenseFiles
{
    public class InvalidLicenseFileFormatException : Exception
    {
        public InvalidLicenseFileFormatException()
        {
        }

        public InvalidLicenseFileFormatException(String message)
            : base(message)
        {
        }

        protected InvalidLicenseFileFormatException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Keeps the original exception as InnerException, so its stack trace stays reachable from
        /// this one.
        /// </summary>
        public InvalidLicenseFileFormatException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }


}
