/*
 * Fetches the user's workspace organisation list over a named pipe. The client side sends a
 * request and waits for the matching response. The nested host module answers that request by
 * calling a message service and writing the result back on the pipe, or an error built from the
 * exception if the call fails. The two sides are paired only by the two shared message names.
 */
namespace WELTERIA.Ext.Workspace
{
    using WELTERIA.Client;
    using WELTERIA.Client.IO.Pipes;
    using WELTERIA.Client.Win32.IO.Pipes;
    using WELTERIA.Core;
    using WELTERIA.Core.Text.Json;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public class WorkspaceUtil
    {
        private readonly ILog _log;

        /// <summary>
        /// Each name equals its own identifier, so client and host agree on the strings without
        /// separate literals.
        /// </summary>
        public const string GetWorkspaceOrgsRequest = nameof(GetWorkspaceOrgsRequest);
        public const string GetWorkspaceOrgsResponse = nameof(GetWorkspaceOrgsResponse);


        public WorkspaceUtil(ILog log)
        {
            _log = log.CreateSubLog("WorkspaceUtilClient");
        }

        public async Task<IJsonValue> GetWorkspaceOrgsAsync()
        {
            using (var runCancellationTokenSource = new CancellationTokenSource())
            {
                try
                {
                    var pipeClient = new PipeClient(_log, "WELTERIAServicePipe", 5000, runCancellationTokenSource.Token);
                    var pipeHost = await pipeClient.GetConnectedHostChannelAsync();

                    var responseTcs = new TaskCompletionSource<IJsonValue>();

                    // The handler is registered before the request is sent, so a response that
                    // arrives immediately after sending is still caught. TrySetResult ignores any
                    // later duplicate response.
                    pipeClient.OnMessage<IJsonValue>(GetWorkspaceOrgsResponse, responseResult =>
                       {
                           responseTcs.TrySetResult(responseResult);
                       });

                    await pipeHost.SendMessageAsync(GetWorkspaceOrgsRequest, (object)null);

                    // No timeout applies at this point. The task finishes only once a response
                    // message arrives.
                    return await responseTcs.Task;
                }
                finally
                {
                    // Cancelling in finally stops the pipe client's run token whether the call
                    // returned or threw.
                    runCancellationTokenSource.Cancel();
                }
            }
        }

        public class ModuleBuilder : IMessageServiceModuleBuilder
        {
            private readonly ILog _log;

            public ModuleBuilder(ILog log)
            {
                _log = log.CreateSubLog("WorkspaceUtilHost");
            }

            public void BuildModule(IMessageService messageService, IMessageServiceActionBuilder actionBuilder)
            {
                actionBuilder.OnMessage(GetWorkspaceOrgsRequest, async pipeChannel =>
                {
                    var messageRequest = new MessageRequest
                    {
                        TargetNodeId = "WELTERIA",
                    };

                    messageRequest.Headers.SetAppId("Workspace");
                    messageRequest.Headers.SetMethodName("GetUserOrgList");

                    try
                    {
                        _log.Debug($"Receive {GetWorkspaceOrgsRequest} message.");

                        var messageResponse = await messageService.ClientSendMessageAsync(messageRequest);

                        _log.Debug($"Response {messageResponse.JsonSerializeToString()}");

                        await pipeChannel.SendMessageResponseAsync(GetWorkspaceOrgsResponse, messageResponse);
                    }
                    catch (Exception e)
                    {
                        // A failure is sent back as a response rather than thrown, so the waiting
                        // client's task still completes instead of waiting forever.
                        await pipeChannel.SendMessageResponseAsync(GetWorkspaceOrgsResponse, messageRequest.ResponseWith(e));
                    }
                });
            }
        }

    }
}
