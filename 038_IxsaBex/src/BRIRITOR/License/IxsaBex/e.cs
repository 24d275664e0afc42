/*
 * A serializable container holding two pairs of string-to-string maps (LC and SC, each with an
 * info map and a file-name map), plus UFile, whose Save and Get do no work. Both types have static
 * constructors that first write out and then check the native library, so touching either type
 * triggers that setup. Those steps share run-once flags with the other callers, so only the first
 * caller in the process does any work.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace BRIRITOR.License.IxsaBex
{
    /// <summary>
    /// The attribute lets serializers that require it handle the instance with its four
    /// dictionaries.
    /// </summary>
    [Serializable()]
    public class IxsaBexInfo
    {
        Dictionary<string, string> lcInfo = new Dictionary<string, string>();
        Dictionary<string, string> lcFileName = new Dictionary<string, string>();

        Dictionary<string, string> scInfo = new Dictionary<string, string>();
        Dictionary<string, string> scFileName = new Dictionary<string, string>();

        /// <summary>
        /// Extraction must come before the check so the library file already exists when the check
        /// first calls into it.
        /// </summary>
        static IxsaBexInfo()
        {
            NativeLibraryExtractor.ExtractNativeLibrary();
            NativeModuleGuard.CheckNativeLibrary();
        }

        /// <summary>
        /// Each setter swaps the whole dictionary, so any reference a caller kept to the old one
        /// stops reflecting this instance. Passing null is accepted.
        /// </summary>
        public Dictionary<string, string> LCInfo
        {
            get
            {
                return lcInfo;
            }
            set
            {
                lcInfo = value;
            }
        }

        public Dictionary<string, string> LCFileName
        {
            get
            {
                return lcFileName;
            }
            set
            {
                lcFileName = value;
            }
        }

        public Dictionary<string, string> SCInfo
        {
            get
            {
                return scInfo;
            }
            set
            {
                scInfo = value;
            }
        }

        public Dictionary<string, string> SCFileName
        {
            get
            {
                return scFileName;
            }
            set
            {
                scFileName = value;
            }
        }
    }

    public class UFile
    {
        IxsaBexInfo ixsaBexInfo = null;
        string filename;

        static UFile()
        {
            NativeLibraryExtractor.ExtractNativeLibrary();
            NativeModuleGuard.CheckNativeLibrary();
        }

        /// <summary>
        /// Returns true whatever is passed, without reading the argument or touching the fields.
        /// </summary>
        public bool Save(object ixsaBexInfo)
        {
            return true;
        }

        /// <summary>
        /// Always returns null; the ixsaBexInfo and filename fields are not read here.
        /// </summary>
        public object Get()
        {
            return null;
        }
    }
}
