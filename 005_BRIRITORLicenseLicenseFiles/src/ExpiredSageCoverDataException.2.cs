/*
 * Gives this failure a type of its own, so a catch block can tell it apart from other exceptions.
 * All four constructors just forward to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace BRIRITOR.License.LicenseFiles
{
    public class ExpiredSageCoverDataException : Exception
    {

        public ExpiredSageCoverDataException()
        {
        }

        public ExpiredSageCoverDataException(String message)
            : base(message)
        {
        }

        /// <summary>
        /// Deserialization path. The base class reads back message and inner exception; there is no
        /// extra state to restore.
        /// </summary>
        protected ExpiredSageCoverDataException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public ExpiredSageCoverDataException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
