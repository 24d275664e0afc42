/*
 * Holds a shared static string-to-int dictionary; the empty static constructor leaves it null.
 */
using System.Collections.Generic;

namespace BRIRITOR.License.LicenseFiles
{
    class BoolEx
    {
        // Methods
        static BoolEx()
        {
        }
        
        // Fields
        internal static Dictionary<string, int> entries;
    
    }
}
