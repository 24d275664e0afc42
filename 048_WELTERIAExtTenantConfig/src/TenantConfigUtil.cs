namespace WELTERIA.Ext.TenantConfig
{
    using WELTERIA.Client;
    using WELTERIA.Client.IO.Pipes;
    using WELTERIA.Core;
    using WELTERIA.Core.Text.Json;
    using System;

    /// <summary>
    /// Tenant configuration module of the client service, the same shape as its siblings
    /// (AttacheEInvoice, WorkspaceUtil): a pipe request relayed to the backend app "TenantConfig".
    /// </summary>
    public class TenantConfigUtil
    {
        public const string GetTenantConfigRequest = nameof(GetTenantConfigRequest);
        public const string GetTenantConfigResponse = nameof(GetTenantConfigResponse);

        public class ModuleBuilder : IMessageServiceModuleBuilder
        {
            private readonly ILog _log;

            public ModuleBuilder(ILog log)
            {
                _log = log.CreateSubLog("TenantConfigUtilHost");
            }

            public void BuildModule(IMessageService messageService, IMessageServiceActionBuilder actionBuilder)
            {
                // Sends the request, with the pipe payload as its content, to the backend and pipes
                // the response back to the client.
                actionBuilder.OnMessage(GetTenantConfigRequest, async (IPipeChannel pipeChannel, IJsonValue payload) =>
                {
                    var messageRequest = new MessageRequest
                    {
                        TargetNodeId = "WELTERIA",
                        Content = payload,
                    };

                    messageRequest.Headers.SetAppId("TenantConfig");
                    messageRequest.Headers.SetMethodName("GetTenantConfig");

                    try
                    {
                        _log.Debug($"Receive {GetTenantConfigRequest} message.");

                        var messageResponse = await messageService.ClientSendMessageAsync(messageRequest);

                        _log.Debug($"Response {messageResponse.JsonSerializeToString()}");

                        await pipeChannel.SendMessageResponseAsync(GetTenantConfigResponse, messageResponse);
                    }
                    catch (Exception e)
                    {
                        await pipeChannel.SendMessageResponseAsync(GetTenantConfigResponse, messageRequest.ResponseWith(e));
                    }
                });
            }
        }
    }
}
