/*
 * Exception that carries a numeric error code alongside its message. The constants name the codes
 * for lookup, date and time, hash, cache and reply failures.
 */
using System;

namespace BRIRITOR.Common.License.Base
{
    public class MobileLicenseException : Exception
    {
        #region Properties

        /// <summary>
        /// Set only by the two-argument constructor and read through ErrorNumber.
        /// </summary>
        private int _errorNumber;
        public int ErrorNumber => _errorNumber;

        #endregion

        #region Constants

        /// <summary>
        /// All codes are negative, and only the not-found code lies outside the -100001 to -100008
        /// range.
        /// </summary>
        public const int ERRNO_LICENSE_NOT_FOUND      = -2;
        public const int ERRNO_LICENSE_EXPIRED        = -100001;
        public const int ERRNO_INVALID_CHECKOUT_DATE  = -100002;
        public const int ERRNO_SYSTEM_TIME_ALTERED    = -100003;
        public const int ERRNO_HASH_CHECK_FAILED      = -100004;

        public const int ERRNO_CACHE_CORRUPTED        = -100005;
        public const int ERRNO_CACHE_EXPIRED          = -100006;
        public const int ERRNO_LC_REPLY_CORRUPTED     = -100007;
        public const int ERRNO_LC_REPLY_EMPTY         = -100008;

        #endregion

        #region Methods

        /// <summary>
        /// With this constructor ErrorNumber keeps the int default 0, which matches none of the
        /// constants.
        /// </summary>
        public MobileLicenseException(String message)
            : base(message) {}
        public MobileLicenseException(String message, int errorNumber)
            : base(message) {
            _errorNumber = errorNumber;
        }
        
        #endregion
    }
}
