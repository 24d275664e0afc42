/*
 * Serves as the base for an application's message handler. It registers the application's
 * description during Init and then answers two kinds of request, chosen by the message-type
 * header. RPC requests pass the method-name header and the request content to the subclass's
 * InvokeMethodAsync and wrap its return value as the response. SYS requests support only
 * GetAppContext, which fills a list of context entries through the subclass. Results and handled
 * errors are written to context.Response. Exceptions other than AppMessageHandlerException that
 * are raised during an RPC call leave ProcessMessageAsync.
 */
using WELTERIA.Core;
using WELTERIA.Core.Text;
using WELTERIA.Core.Text.Json;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WELTERIA.Client.MessageHandlers
{
    public abstract class AppMessageHandler : MessageHandlerNode
    {
        protected abstract ILog Log { get; }

        public abstract string AppId { get; }

        protected abstract void PopulateAppInfo(ClientAppInfo appInfo);

        protected abstract Task PopulateAppContextListAsync(List<ClientAppContext> appContextList, IJsonValue requestorContext);

        protected abstract Task<IJsonValue> InvokeMethodAsync(IMessageContext context, string methodName, IJsonValue methodParam);

        public override async Task ProcessMessageAsync(IMessageContext context)
        {
            if (context.Request.IsRemoteCall())
            {
                Log?.Debug("Process RPC message...");
                await ProcessRpcMessageAsync(context);
            }
            else if (context.Request.IsSystemCall())
            {
                Log?.Debug("Process SYS message...");
                await ProcessSysMessageAsync(context);
            }
            else
            {
                Log?.Error("Unsupported message type: " + context.Request.Headers.GetMessageType());
                context.Response = context.Request.ResponseWithError("Unsupported message type: " + context.Request.Headers.GetMessageType());
            }
        }

        /// <summary>
        /// Validation runs after PopulateAppInfo, so a subclass may change the defaults. Leaving
        /// AppId or AppName null or empty, or AppTypes null, throws before anything is registered.
        /// </summary>
        public override void Init(IMessageHandlerRegistrar registrar)
        {
            // Both names start as the AppId property value, and PopulateAppInfo may replace either
            // one.
            ClientAppInfo appInfo = new ClientAppInfo()
            {
                AppId = AppId,
                AppName = AppId,
            };

            PopulateAppInfo(appInfo);

            if (appInfo.AppId == null) throw new System.ArgumentNullException(nameof(appInfo.AppId));
            if (appInfo.AppId.Length <= 0) throw new System.ArgumentException($"Value cannot be empty string", nameof(appInfo.AppId));
            if (appInfo.AppName == null) throw new System.ArgumentNullException(nameof(appInfo.AppName));
            if (appInfo.AppName.Length <= 0) throw new System.ArgumentException($"Value cannot be empty string", nameof(appInfo.AppName));
            if (appInfo.AppTypes == null) throw new System.ArgumentNullException(nameof(appInfo.AppTypes));

            registrar.RegisterApplication(appInfo);
            base.Init(registrar);
        }

        /// <summary>
        /// An AppMessageHandlerException becomes an error response that carries its message. Any
        /// other exception leaves this method and reaches the caller of ProcessMessageAsync.
        /// </summary>
        private async Task ProcessRpcMessageAsync(IMessageContext context)
        {
            try
            {
                string methodName = context.Request.Headers.GetMethodName();

                if (methodName.NotBlank())
                {
                    // The whole request content is handed over as the method parameter. Whatever
                    // InvokeMethodAsync returns is passed to ResponseWith as the response.
                    var returnValue = await InvokeMethodAsync(context, methodName, methodParam: context.Request.Content);
                    context.Response = context.Request.ResponseWith(returnValue);
                }
                else
                {
                    Log.Error("Receive RPC message without method name.");
                    context.Response = context.Request.ResponseWithError("RPC message missing method name");
                }
            }
            catch (AppMessageHandlerException ex)
            {
                context.Response = context.Request.ResponseWithError(ex.Message);
            }
        }

        private async Task ProcessSysMessageAsync(IMessageContext context)
        {
            try
            {
                string sysCallType = context.Request.Headers.GetMethodName();

                // A C# string switch compares ordinally and case-sensitively, so only the exact
                // name GetAppContext is served. A null name falls to the default branch.
                switch (sysCallType)
                {
                    case "GetAppContext":
                        {
                            List<ClientAppContext> appContextList = new List<ClientAppContext>();
                            // The request content is passed as the requestor's context. The list
                            // starts empty and is sent back as filled, so an implementation that
                            // adds nothing yields an empty list.
                            await PopulateAppContextListAsync(appContextList, context.Request.Content);
                            context.Response = context.Request.ResponseWith(appContextList);

                            break;
                        }

                    default:
                        {
                            context.Response = context.Request.ResponseWithError("Unknown SYS message: " + sysCallType);
                            break;
                        }
                }
            }
            catch (System.Exception ex)
            {
                context.Response = context.Request.ResponseWith(ex);
            }
        }
    }
}
