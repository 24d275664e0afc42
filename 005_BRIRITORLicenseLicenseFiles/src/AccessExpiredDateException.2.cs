/*
 * Defines an exception type of its own, so callers can catch this case separately from other
 * exceptions. Each constructor only hands its arguments to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace BRIRITOR.License.LicenseFiles
{
    public class AccessExpiredDateException : Exception
    {
        // Methods
        public AccessExpiredDateException()
        {
        }

        public AccessExpiredDateException(String message)
            : base(message)
        {
        }

        /// <summary>
        /// Used when deserializing. Exception restores the message and inner exception from info,
        /// because this type adds no fields of its own.
        /// </summary>
        protected AccessExpiredDateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public AccessExpiredDateException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
