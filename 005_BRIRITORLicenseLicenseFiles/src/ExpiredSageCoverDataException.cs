/*
 * Declares an exception type with the four usual Exception constructors, each handing its
 * arguments unchanged to the base constructor, so it carries only a message and an optional inner
 * exception.
 */
using System;
using System.Management;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;

namespace BRIRITOR.License.LicenseFiles
{
    public class ExpiredSageCoverDataException : Exception
    {
        public ExpiredSageCoverDataException()
        {
        }
        public ExpiredSageCoverDataException(string message) : base(message)
        {
        }
        /// <summary>
        /// Used by runtime serialization to rebuild the exception from SerializationInfo.
        /// </summary>
        protected ExpiredSageCoverDataException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        public ExpiredSageCoverDataException(string message, Exception innerException)
            : base(message, innerException)
	    {
	    }
        static ExpiredSageCoverDataException()
        {
        }
    }
}
