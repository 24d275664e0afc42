using System;
using System.Runtime.Serialization;

namespace BRIRITOR.Common.License
{
    /// <summary>
    /// Exception thrown if the license is not in the container
    /// </summary>
    [Serializable]
    public class LicenseNotFoundException : Exception
    {
        public LicenseNotFoundException() : base() { }
        protected LicenseNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
