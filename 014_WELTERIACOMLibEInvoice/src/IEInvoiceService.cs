/*
 * Defines the COM contract through which a client creates entity-mapping and writer helpers,
 * parses JSON from a string or file, and starts e-invoice operations. Each Begin method returns
 * void and takes a caller-chosen invocationId. Each has a completed event whose signature repeats
 * that id with a response object, so the caller matches results to requests by id. Failures are
 * surfaced as a separate OnException event that also carries the id.
 */
using System.Runtime.InteropServices;
using WELTERIA.Client.VFP;

namespace WELTERIA.COMLib.EInvoice
{
    /// <summary>
    /// A dual interface can be called early-bound through the vtable or late-bound through
    /// IDispatch by the DispIds below. Changing the Guid or any DispId breaks clients built against
    /// the current values.
    /// </summary>
    [ComVisible(true)]
    [Guid("0358D968-9026-41CD-9BD0-CE58E7BE83AD")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IEInvoiceService
    {
        /// <summary>
        /// A two-dimensional object array reaches .NET from COM as a SAFEARRAY, so the client can
        /// pass a 2D array directly.
        /// </summary>
        [DispId(100)]
        IVfpEntityMapper CreateMapper(object[,] fieldStructure);

        [DispId(101)]
        IVfpObjectWriter CreateObject();

        [DispId(102)]
        IVfpListWriter CreateList();

        [DispId(103)]
        object JsonDeserialize(string jsonString);

        [DispId(104)]
        object JsonDeserializeFromFile(string jsonFilepath);

        /// <summary>
        /// Operation DispIds start at 1000, apart from the helper methods numbered from 100.
        /// </summary>
        [DispId(1000)]
        void BeginGetWorkspaceOrgs(string invocationId);

        [DispId(1001)]
        void BeginSubmitDocument(
            string invocationId,
            string workspaceOrgId,
            string companyRefId,
            string invoiceRefId,
            string webhookAppId,
            object events,
            object companyInfo,
            object invoicePayload);

        [DispId(1002)]
        void BeginSearchTin(
            string invocationId,
            string workspaceOrgId,
            string subtenantExternalRefId,
            string taxpayerName,
            string idValue,
            string idType,
            string fileType);

        [DispId(1003)]
        void BeginCancelDocument(
            string invocationId,
            string workspaceOrgId,
            string subtenantExternalRefId,
            string documentUuid,
            string reason,
            string onBehalfOfTin);

        [DispId(1004)]
        event GetWorkspaceOrgsCompletedDelegate GetWorkspaceOrgsCompleted;

        [DispId(1005)]
        event SubmitDocumentCompletedDelegate SubmitDocumentCompleted;

        [DispId(1006)]
        event SearchTinCompletedDelegate SearchTinCompleted;

        [DispId(1007)]
        event CancelDocumentCompletedDelegate CancelDocumentCompleted;

        [DispId(1008)]
        event OnExceptionDelegate OnException;
    }

    /// <summary>
    /// Dispatch-only outgoing interface: a client's sink receives each callback through
    /// IDispatch.Invoke by the DispId given here.
    /// </summary>
    [ComVisible(true)]
    [Guid("73128938-78C6-4A5C-9697-852AE32A46D8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IEInvoiceServiceEvents
    {
        [DispId(unchecked((int)0x70000000))]
        void GetWorkspaceOrgsCompleted(string invocationId, object response);

        [DispId(unchecked((int)0x70000001))]
        void SubmitDocumentCompleted(string invocationId, object response);

        [DispId(unchecked((int)0x70000002))]
        void SearchTinCompleted(string invocationId, object response);

        [DispId(unchecked((int)0x70000003))]
        void CancelDocumentCompleted(string invocationId, object response);

        /// <summary>
        /// Error text arrives as two plain strings rather than an exception object, so the client
        /// needs no .NET types to read it.
        /// </summary>
        [DispId(unchecked((int)0x70000004))]
        void OnException(string invocationId, string errorMessage, string errorDetails);
    }

    /// <summary>
    /// Each delegate matches the parameter list of the same-named sink method above.
    /// </summary>
    public delegate void GetWorkspaceOrgsCompletedDelegate(string invocationId, object response);
    public delegate void SubmitDocumentCompletedDelegate(string invocationId, object response);
    public delegate void SearchTinCompletedDelegate(string invocationId, object response);
    public delegate void CancelDocumentCompletedDelegate(string invocationId, object response);
    public delegate void OnExceptionDelegate(string invocationId, string errorMessage, string errorDetails);
}
