/*
 * Failure codes for the updater; None is zero and every failure is negative, with -1 for a general
 * exception and the -100 range for specific failures.
 */
using System;

namespace ClassicOnlineUpdater
{
    public enum ProcessErrorCode
    {
        None = 0,
        Exception = -1,
        MissingArgument = -100,
        MissingCatalog = -101,
        FailedCreateTempFolder = -102,
        NoUpdatePackage = -103,
        CorruptedPackage = -104,
        FailedCustomUpdateTask = -105
    }
}
