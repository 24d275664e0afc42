/*
 * Declares an exception type with the four usual Exception constructors, each handing its
 * arguments unchanged to the base constructor, so it carries nothing beyond a message and an
 * optional inner exception.
 */
using System;
using System.Management;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;

namespace BRIRITOR.License.LicenseFiles
{
    public class InvalidLicenseFileFormatException : Exception
    {
        public InvalidLicenseFileFormatException()
        {
        }
        public InvalidLicenseFileFormatException(string message) : base(message)
        {
        }
        /// <summary>
        /// Used by runtime serialization to rebuild the exception from SerializationInfo.
        /// </summary>
        protected InvalidLicenseFileFormatException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        public InvalidLicenseFileFormatException(string message, Exception innerException)
            : base(message, innerException)
	    {
	    }
        static InvalidLicenseFileFormatException()
        {
        }
    }
}
