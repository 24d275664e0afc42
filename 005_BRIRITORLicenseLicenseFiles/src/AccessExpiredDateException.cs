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
    using RequestGeneration;

    public class AccessExpiredDateException : Exception
    {
        public AccessExpiredDateException()
        {
        }
        public AccessExpiredDateException(string message) : base(message)
        {
        }
        /// <summary>
        /// Used by runtime serialization to rebuild the exception from SerializationInfo.
        /// </summary>
        protected AccessExpiredDateException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        public AccessExpiredDateException(string message, Exception innerException)
            : base(message, innerException)
	    {
	    }
        static AccessExpiredDateException()
        {
        }
    }
}
