/*
 * Forwards e-invoice requests from a client process, over a named pipe, to a host module that
 * relays them to a message service. On the client side, each of the three async methods opens its
 * own PipeClient on "WELTERIAServicePipe". It registers a handler for the matching response name,
 * sends the request payload, and awaits the reply through a TaskCompletionSource. On the host
 * side, ModuleBuilder registers handlers for the same three request names. Each handler wraps the
 * payload in a MessageRequest addressed to node "WELTERIA", sends it with ClientSendMessageAsync,
 * and answers on the pipe under the paired response name, including when an exception occurs. The
 * shared name constants are what tie each client call to its host handler.
 */
using WELTERIA.Client;
using WELTERIA.Client.IO.Pipes;
using WELTERIA.Client.Win32.IO.Pipes;
using WELTERIA.Core;
using WELTERIA.Core.Text.Json;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace WELTERIA.Ext.EInvoice.Attache
{
    public class AttacheEInvoice
    {
        /// <summary>
        /// Sub-log named for the client side; ModuleBuilder keeps its own separate sub-log for the
        /// host side.
        /// </summary>
        private readonly ILog _log;

        public AttacheEInvoice(ILog log)
        {
            _log = log.CreateSubLog("AttacheEInvoiceClient");
        }

        /// <summary>
        /// Each constant's value is its own identifier text, so renaming one changes the message
        /// name sent on the pipe; the client methods and the host handlers read the same constants
        /// and must agree.
        /// </summary>
        public const string SubmitDocumentRequest = nameof(SubmitDocumentRequest);
        public const string SubmitDocumentResponse = nameof(SubmitDocumentResponse);

        public const string SearchTinRequest = nameof(SearchTinRequest);
        public const string SearchTinResponse = nameof(SearchTinResponse);

        public const string CancelDocumentRequest = nameof(CancelDocumentRequest);
        public const string CancelDocumentResponse = nameof(CancelDocumentResponse);

        /// <summary>
        /// Sent by SubmitDocumentAsync and received as the typed payload by the host's
        /// SubmitDocumentRequest handler, which serializes it again as the outgoing message
        /// content.
        /// </summary>
        public class SubmitDocumentPayload
        {
            public string WorkspaceOrgId { get; set; }
            public string CompanyRefId { get; set; }
            public string InvoiceRefId { get; set; }
            public string WebhookAppId { get; set; }
            public IJsonValue WebhookEvents { get; set; }
            public IJsonValue CompanyInfo { get; set; }
            public IJsonValue InvoicePayload { get; set; }
        }

        /// <summary>
        /// The result is the JSON the host sends back as SubmitDocumentResponse; when the host's
        /// forwarding throws, this is the error response built by ResponseWith, not an exception in
        /// this process.
        /// </summary>
        public async Task<IJsonValue> SubmitDocumentAsync(string invocationId, string workspaceOrgId, string companyRefId, string invoiceRefId, string webhookAppId, object events, object companyInfo, object invoicePayload)
        {
            // One token source per call, scoped to this call's pipe client and disposed when the
            // method ends.
            using (CancellationTokenSource runCancellationTokenSource = new CancellationTokenSource())
            {
                try
                {
                    var pipeClient = new PipeClient(_log, "WELTERIAServicePipe", 5000, runCancellationTokenSource.Token);
                    var pipeHost = await pipeClient.GetConnectedHostChannelAsync();

                    // The response handler is registered before the request is sent, so a reply
                    // that arrives immediately is not missed.
                    var responseTcs = new TaskCompletionSource<IJsonValue>();
                    // TrySetResult keeps a second SubmitDocumentResponse message from throwing;
                    // only the first one sets the result.
                    pipeClient.OnMessage<IJsonValue>(SubmitDocumentResponse, (IJsonValue responseResult) => responseTcs.TrySetResult(responseResult));

                    // The object arguments are converted to IJsonValue here, so any value that
                    // ToJsonValue accepts can be passed as events, company info or invoice
                    // payload.
                    await pipeHost.SendMessageAsync(SubmitDocumentRequest, messagePayload: new SubmitDocumentPayload
                    {
                        WorkspaceOrgId = workspaceOrgId,
                        CompanyRefId = companyRefId,
                        InvoiceRefId = invoiceRefId,
                        WebhookAppId = webhookAppId,
                        WebhookEvents = events.ToJsonValue(),
                        CompanyInfo = companyInfo.ToJsonValue(),
                        InvoicePayload = invoicePayload.ToJsonValue()
                    });

                    // The call completes only when the registered SubmitDocumentResponse handler
                    // fires.
                    return await responseTcs.Task;
                }
                finally
                {
                    // Cancelling in finally signals the token given to this call's PipeClient on
                    // both success and exception, before the using block disposes the source.
                    runCancellationTokenSource.Cancel();
                }
            }
        }

        /// <summary>
        /// Carries the taxpayer lookup fields from SearchTinAsync to the host's SearchTinRequest
        /// handler.
        /// </summary>
        public class SearchTinPayload
        {
            public string WorkspaceOrgId { get; set; }
            public string SubtenantExternalRefId { get; set; }
            public string TaxpayerName { get; set; }
            public string IdValue { get; set; }
            public string IdType { get; set; }
            public string FileType { get; set; }
        }

        /// <summary>
        /// Follows the same connect, register, send and await sequence as SubmitDocumentAsync,
        /// keyed on SearchTinRequest and SearchTinResponse.
        /// </summary>
        public async Task<IJsonValue> SearchTinAsync(string invocationId, string workspaceOrgId, string subtenantExternalRefId, string taxpayerName, string idValue, string idType, string fileType)
        {
            using (CancellationTokenSource runCancellationTokenSource = new CancellationTokenSource())
            {
                try
                {
                    var pipeClient = new PipeClient(_log, "WELTERIAServicePipe", 5000, runCancellationTokenSource.Token);
                    var pipeHost = await pipeClient.GetConnectedHostChannelAsync();

                    var responseTcs = new TaskCompletionSource<IJsonValue>();
                    // Registered before the send for the same reason as in SubmitDocumentAsync; a
                    // SubmitDocumentResponse or CancelDocumentResponse would not complete this
                    // task.
                    pipeClient.OnMessage<IJsonValue>(SearchTinResponse, (IJsonValue responseResult) => responseTcs.TrySetResult(responseResult));

                    await pipeHost.SendMessageAsync(SearchTinRequest, messagePayload: new SearchTinPayload
                    {
                        WorkspaceOrgId = workspaceOrgId,
                        SubtenantExternalRefId = subtenantExternalRefId,
                        TaxpayerName = taxpayerName,
                        IdValue = idValue,
                        IdType = idType,
                        FileType = fileType
                    });

                    return await responseTcs.Task;
                }
                finally
                {
                    runCancellationTokenSource.Cancel();
                }
            }
        }

        /// <summary>
        /// Carries the document identifier, reason and on-behalf-of TIN from CancelDocumentAsync to
        /// the host's CancelDocumentRequest handler.
        /// </summary>
        public class CancelDocumentPayload
        {
            public string WorkspaceOrgId { get; set; }
            public string SubtenantExternalRefId { get; set; }
            public string DocumentUuid { get; set; }
            public string Reason { get; set; }
            public string OnBehalfOfTin { get; set; }
        }

        /// <summary>
        /// Same request/response pattern as the other two methods, keyed on CancelDocumentRequest
        /// and CancelDocumentResponse.
        /// </summary>
        public async Task<IJsonValue> CancelDocumentAsync(string invocationId, string workspaceOrgId, string subtenantExternalRefId, string documentUuid, string reason, string onBehalfOfTin)
        {
            using (CancellationTokenSource runCancellationTokenSource = new CancellationTokenSource())
            {
                try
                {
                    var pipeClient = new PipeClient(_log, "WELTERIAServicePipe", 5000, runCancellationTokenSource.Token);
                    var pipeHost = await pipeClient.GetConnectedHostChannelAsync();

                    var responseTcs = new TaskCompletionSource<IJsonValue>();
                    pipeClient.OnMessage<IJsonValue>(CancelDocumentResponse, (IJsonValue responseResult) => responseTcs.TrySetResult(responseResult));

                    await pipeHost.SendMessageAsync(CancelDocumentRequest, messagePayload: new CancelDocumentPayload
                    {
                        WorkspaceOrgId = workspaceOrgId,
                        SubtenantExternalRefId = subtenantExternalRefId,
                        DocumentUuid = documentUuid,
                        Reason = reason,
                        OnBehalfOfTin = onBehalfOfTin
                    });

                    return await responseTcs.Task;
                }
                finally
                {
                    // Signals this call's pipe token on every exit path, as in the other methods.
                    runCancellationTokenSource.Cancel();
                }
            }
        }

        /// <summary>
        /// Host-side counterpart: it turns pipe requests into calls on the message service and
        /// writes the results back to the pipe channel the request came in on.
        /// </summary>
        public class ModuleBuilder : IMessageServiceModuleBuilder
        {
            private readonly ILog _log;

            public ModuleBuilder(ILog log)
            {
                _log = log.CreateSubLog("AttacheEInvoiceHost");
            }

            /// <summary>
            /// Registers one handler per request name; each handler differs only in its payload
            /// type, the method name header and the response name it replies with.
            /// </summary>
            public void BuildModule(IMessageService messageService, IMessageServiceActionBuilder actionBuilder)
            {
                actionBuilder.OnMessage(SubmitDocumentRequest, async (IPipeChannel pipeChannel, SubmitDocumentPayload payload) =>
                {
                    // Created outside the try block so the catch block can still build an error
                    // response from it with ResponseWith.
                    var messageRequest = new MessageRequest
                    {
                        TargetNodeId = "WELTERIA"
                    };

                    // The app id and method name headers select the remote operation; here
                    // SubmitDocumentRequest maps to the method "SubmitInvoice".
                    messageRequest.Headers.SetAppId("EInvoiceService");
                    messageRequest.Headers.SetMethodName("SubmitInvoice");

                    try
                    {
                        _log.Debug($"Receive {SubmitDocumentRequest} message.");

                        // The typed payload is serialized back to JSON, so the property names of
                        // SubmitDocumentPayload become the content's field names.
                        messageRequest.Content = payload.ToJsonValue();

                        var messageResponse = await messageService.ClientSendMessageAsync(messageRequest);

                        _log.Debug($"Response {messageResponse.JsonSerializeToString()}");

                        // The reply must use SubmitDocumentResponse, because that is the only name
                        // SubmitDocumentAsync listens for.
                        await pipeChannel.SendMessageResponseAsync(SubmitDocumentResponse, messageResponse);
                    }
                    catch (Exception ex)
                    {
                        // Replying on failure lets the client's awaited task complete with an
                        // error response instead of waiting indefinitely.
                        await pipeChannel.SendMessageResponseAsync(SubmitDocumentResponse, messageRequest.ResponseWith(ex));
                    }
                });

                // Same forwarding as the submit handler, calling the method "SearchTin" and
                // replying with SearchTinResponse.
                actionBuilder.OnMessage(SearchTinRequest, async (IPipeChannel pipeChannel, SearchTinPayload payload) =>
                {
                    var messageRequest = new MessageRequest
                    {
                        TargetNodeId = "WELTERIA"
                    };

                    messageRequest.Headers.SetAppId("EInvoiceService");
                    messageRequest.Headers.SetMethodName("SearchTin");

                    try
                    {
                        _log.Debug($"Receive {SearchTinRequest} message.");

                        messageRequest.Content = payload.ToJsonValue();

                        var messageResponse = await messageService.ClientSendMessageAsync(messageRequest);

                        _log.Debug($"Response {messageResponse.JsonSerializeToString()}");

                        await pipeChannel.SendMessageResponseAsync(SearchTinResponse, messageResponse);
                    }
                    catch (Exception ex)
                    {
                        // Errors are returned under SearchTinResponse so SearchTinAsync still
                        // receives a result.
                        await pipeChannel.SendMessageResponseAsync(SearchTinResponse, messageRequest.ResponseWith(ex));
                    }
                });

                // Same forwarding pattern, calling the method "CancelDocument" and replying with
                // CancelDocumentResponse.
                actionBuilder.OnMessage(CancelDocumentRequest, async (IPipeChannel pipeChannel, CancelDocumentPayload payload) =>
                {
                    var messageRequest = new MessageRequest
                    {
                        TargetNodeId = "WELTERIA"
                    };

                    messageRequest.Headers.SetAppId("EInvoiceService");
                    messageRequest.Headers.SetMethodName("CancelDocument");

                    try
                    {
                        _log.Debug($"Receive {CancelDocumentRequest} message.");

                        messageRequest.Content = payload.ToJsonValue();

                        var messageResponse = await messageService.ClientSendMessageAsync(messageRequest);

                        _log.Debug($"Response {messageResponse.JsonSerializeToString()}");

                        await pipeChannel.SendMessageResponseAsync(CancelDocumentResponse, messageResponse);
                    }
                    catch (Exception ex)
                    {
                        // Errors are returned under CancelDocumentResponse so CancelDocumentAsync
                        // still receives a result.
                        await pipeChannel.SendMessageResponseAsync(CancelDocumentResponse, messageRequest.ResponseWith(ex));
                    }
                });
            }
        }
    }
}
