/*
 * Declares a dedicated exception type for callers to catch by name. The constructors add no state
 * and pass everything on to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace BRIRITOR.License.LicenseFiles
{
    public class InsufficientLicenseInfoException : Exception
    {
        public InsufficientLicenseInfoException()
        {
        }

        /// <summary>
        /// A null message is allowed; Exception then reports its own default message text.
        /// </summary>
        public InsufficientLicenseInfoException(String message)
            : base(message)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, relying entirely on Exception to read its
        /// fields.
        /// </summary>
        protected InsufficientLicenseInfoException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public InsufficientLicenseInfoException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
