/*
 * Declares an exception type with the four usual Exception constructors, each passing its
 * arguments unchanged to the base constructor, so it holds only a message and an optional inner
 * exception.
 */
using System;
using System.Management;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;

namespace BRIRITOR.License.LicenseFiles
{
    public class InvalidLicenseFileException : Exception
    {
        public InvalidLicenseFileException()
        {
        }
        public InvalidLicenseFileException(string message) : base(message)
        {
        }
        /// <summary>
        /// Used by runtime serialization to rebuild the exception.
        /// </summary>
        protected InvalidLicenseFileException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        public InvalidLicenseFileException(string message, Exception innerException)
            : base(message, innerException)
	    {
	    }
        static InvalidLicenseFileException()
        {
        }
    }
}
