/*
 * Carries the status of an EllaTor result to COM clients. Values are set through the properties
 * from .NET, and the four ComVisible getters return them unchanged, or null if never set.
 */
using System.Runtime.InteropServices;
using System;
using System.Security.Cryptography;
using __NET = System.Security.Cryptography;
using System.Xml.XPath;
using System.Resources;

namespace BRIRITOR.AddOn.EllaTor.TalmeTo
{
    /// <summary>
    /// ClassInterfaceType.None exposes only the implemented interface to COM. The fixed Guid and
    /// ProgId identify the class to COM callers, so changing them breaks existing clients.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("CD5CFB00-99B8-4131-8D5D-3AF42990D520")]
    [ProgId("BRIRITOR.AddOn.EllaTor.TalmeTo.EllaTorReturn")]
    public class EllaTorReturn : EllaTorReturn_Interface
    {
        public string FileStatus { get; set; }
        public string ErrorMessage { get; set; }
        public string RecordStatus { get; set; }
        public string StatusCode { get; set; }

        [ComVisible(true)]
        public string GetFileStatus()
        {
            return this.FileStatus;
        }

        [ComVisible(true)]
        public string GetErrorMessage()
        {
            return this.ErrorMessage;
        }

        [ComVisible(true)]
        public string GetRecordStatus()
        {
            return this.RecordStatus;
        }

        [ComVisible(true)]
        public string GetStatusCode()
        {
            return this.StatusCode;
        }
    }
}
