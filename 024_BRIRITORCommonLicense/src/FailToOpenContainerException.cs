using System;

namespace BRIRITOR.Common.License
{
    /// <summary>
    /// Exception thrown if the container fail to be read
    /// </summary>
    public class FailToOpenContainerException : Exception
    {
        /// <summary>
        /// Thrown by LicenseContainer when the stored hardware key matches neither key it was built
        /// with.
        /// </summary>
        public FailToOpenContainerException() : base() { }
    }
}
