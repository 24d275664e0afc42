using System;
using System.Runtime.Serialization;

namespace BRIRITOR.Common.License
{
    /// <summary>
    /// Exception thrown if a license has been amended without authorisation
    /// </summary>
    [Serializable]
    public class UnauthorisedLicenseAmendedException : Exception
    {
        public UnauthorisedLicenseAmendedException() : base() { }
        protected UnauthorisedLicenseAmendedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
