using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WELTERIA.Client;
using WELTERIA.Client.MessageHandlers;
using WELTERIA.Core;
using WELTERIA.Core.Configuration;
using WELTERIA.Core.Text.Json;
using Xunit;

namespace Security.Tests
{
    public class WelteriaClientTests
    {
        /// <summary>An application hosted through MethodMappedAppMessageHandler.</summary>
        public class CalcApp
        {
            public CalcApp(string appId) { AppId = appId; }

            public string AppId { get; }

            public decimal Add(decimal a, decimal b) => a + b;

            public async Task<decimal> MultiplyAsync(decimal a, decimal b)
            {
                await Task.Yield();
                return a * b;
            }

            public Task PopulateAppContextListAsync(List<ClientAppContext> appContextList, IJsonValue requestorContext)
            {
                appContextList.Add(new ClientAppContext { ContextId = "C1", ContextName = "Company 1" });
                return Task.CompletedTask;
            }
        }

        public class CalcAppFactory : IMessageHandlerFactory
        {
            public IMessageHandler Create(ILog log, AppConfig config, string[] args) => new MethodMappedAppMessageHandler(log, new CalcApp(args[0]));
        }

        private class MessageContext : IMessageContext
        {
            public string InvocationId => "test-invocation";
            public MessageRequest Request { get; set; }
            public MessageResponse Response { get; set; }
            public IMessageAttachment Attachment => null;
            public IStreamIO StreamIO => null;
            public void RequestTimeoutExtensionAsync() { }
        }

        private class Registrar : IMessageHandlerRegistrar
        {
            public readonly List<ClientAppInfo> Apps = new List<ClientAppInfo>();
            public void RegisterApplication(ClientAppInfo appInfo) => Apps.Add(appInfo);
        }

        private static MessageResponse Send(IMessageHandler handler, string messageType, string appId, string methodName, string content)
        {
            var request = new MessageRequest { Content = content == null ? null : new JsonParser(content).ReadValue() };
            request.Headers.SetMessageType(messageType);
            request.Headers.SetAppId(appId);
            request.Headers.SetMethodName(methodName);
            var context = new MessageContext { Request = request };
            handler.ProcessMessageAsync(context).Wait();
            return context.Response;
        }

        [Fact]
        public void LoaderBuildsHandlersFromConfiguredSource()
        {
            var folder = Path.Combine(Path.GetTempPath(), "WelteriaLoaderTest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var testAssembly = typeof(CalcAppFactory).Assembly.Location;
                File.WriteAllLines(Path.Combine(folder, "apps.imadef"), new[] { testAssembly + " > Security.Tests.No.Such.Type", testAssembly + " > " + typeof(CalcAppFactory).FullName + " > Calc" });
                var config = AppConfig.CreateBuilder()
                    .MergeWith(new Dictionary<string, string> { { "WELTERIA.MessageHandlerSource", "apps.imadef | unknown.txt" } })
                    .Build();
                var lines = new WelteriaClientWin32Tests.ListLogger();
                var log = new Log();
                log.AddLogger(lines);

                var handlers = new MessageHandlerLoader(folder).LoadHandlers(log, config).ToList();

                Assert.Equal(new[] { "Calc" }, handlers.Select(h => h.GetMessageHandlerId()));
                Assert.Equal(1, lines.Count("Created WELTERIA.Client.MessageHandlers.MethodMappedAppMessageHandler"));
                Assert.Empty(new MessageHandlerLoader(folder).LoadHandlers(log, AppConfig.CreateBuilder().Build()));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void DispatcherRoutesByAppIdAndAnswersGetAppContext()
        {
            var log = new Log();
            var dispatcher = new AppDispatcherMessageHandler(new IMessageHandler[]
            {
                new MethodMappedAppMessageHandler(log, new CalcApp("Calc")),
                new MethodMappedAppMessageHandler(log, new CalcApp("Other")),
            });
            var registrar = new Registrar();
            dispatcher.Init(registrar);
            Assert.Equal(new[] { "Calc", "Other" }, registrar.Apps.Select(a => a.AppId).OrderBy(a => a));

            var sum = Send(dispatcher, "RPC", "calc", "Add", "{\"b\":2.5,\"a\":1}");
            Assert.False(sum.IsFailure());
            Assert.Equal("3.5", sum.Content.SerializeToString());
            Assert.Equal("7.5", Send(dispatcher, "RPC", "Calc", "MultiplyAsync", "{\"a\":3,\"b\":2.5}").Content.SerializeToString());

            var contexts = Send(dispatcher, "SYS", "Other", "GetAppContext", "{}");
            Assert.Equal("C1", ((JsonObject)((JsonArray)contexts.Content).Single()).GetValueOrDefault("ContextId").MapTo<string>());

            var unknownApp = Send(dispatcher, "RPC", "Nobody", "Add", "{\"a\":1,\"b\":2}");
            Assert.True(unknownApp.IsFailure());
            Assert.Equal("No handler suitable to handle request: test-invocation", unknownApp.Headers.GetFailMessage());

            var unknownMethod = Send(dispatcher, "RPC", "Calc", "Add", "{\"a\":1}");
            Assert.True(unknownMethod.IsFailure());
            Assert.Equal("Method not found: Add:a", unknownMethod.Headers.GetFailMessage());
        }
    }
}
