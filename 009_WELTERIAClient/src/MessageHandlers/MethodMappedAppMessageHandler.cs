/*
 * Adapts any app object to AppMessageHandler by reflection. The constructor reads the app's AppId,
 * finds its optional PopulateAppInfo and PopulateAppContextListAsync hooks, and indexes its other
 * public methods by name plus sorted parameter names. A call builds the same key from the method
 * name and the JSON object's field names, fills the parameters from those fields and returns the
 * result as JSON.
 */
using WELTERIA.Core;
using WELTERIA.Core.Text.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace WELTERIA.Client.MessageHandlers
{
    public class MethodMappedAppMessageHandler : AppMessageHandler
    {
        /// <summary>
        /// Binds one reflected method to its lookup signature.
        /// </summary>
        private class MethodCallDelegate
        {
            public MethodInfo MethodInfo { get; }

            public string Signature { get; }

            public MethodCallDelegate(MethodInfo methodInfo)
            {
                this.MethodInfo = methodInfo;
                this.Signature = GenerateSignature(this.MethodInfo.Name, this.MethodInfo.GetParameters().Select(p => p.Name));
            }

            public async Task<IJsonValue> InvokeAsync(object app, JsonObject jsonParams)
            {
                // Parameters are filled in declared order from the same-named fields, each mapped
                // to its parameter type.
                var param = this.MethodInfo.GetParameters().Select(p => jsonParams.GetValueOrDefault(p.Name).MapTo(p.ParameterType)).ToArray();
                // A method returning Task is awaited, and the Task's result, if any, is used.
                var result = this.MethodInfo.Invoke(app, param);
                if (result is Task task)
                {
                    await task;
                    var returnType = this.MethodInfo.ReturnType;
                    // The result is read through the declared Task<T> return type, whatever task
                    // subclass the method actually returned.
                    result = returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>)
                        ? returnType.GetProperty("Result").GetValue(task)
                        : null;
                }
                return result.ToJsonValue();
            }

            /// <summary>
            /// Example: Add(y, X) gives "Add:X,y" and a parameterless Add gives "Add:", so field
            /// order never matters.
            /// </summary>
            public static string GenerateSignature(string method, IEnumerable<string> paramNames)
                => method + ":" + string.Join(",", paramNames.OrderBy(p => p, StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Keys compare ignoring case, so "add:x" finds "Add:X".
        /// </summary>
        private readonly Dictionary<string, MethodCallDelegate> _methodCallDict = new Dictionary<string, MethodCallDelegate>(StringComparer.OrdinalIgnoreCase);

        private readonly object _app;
        private readonly MethodInfo _methodPopulateAppInfo;
        private readonly MethodInfo _methodPopulateAppContextListAsync;

        protected override ILog Log { get; }

        public override string AppId { get; }

        public MethodMappedAppMessageHandler(ILog log, object app)
        {
            _app = app;
            var appClazz = _app.GetType();
            // Falls back to the class name when AppId is absent, null or not a string.
            this.AppId = (appClazz.GetProperty("AppId", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty)?.GetValue(_app) as string) ?? appClazz.Name;
            this.Log = log.Root.CreateSubLog(this.AppId);

            _methodPopulateAppInfo = _app.GetType().GetMethod("PopulateAppInfo", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(ClientAppInfo) }, null);
            var methodPopulateAppContextListAsync = _app.GetType().GetMethod("PopulateAppContextListAsync", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(List<ClientAppContext>), typeof(IJsonValue) }, null);
            // A hook that does not return exactly Task is left unset and, if public, is indexed as
            // an ordinary method.
            if (methodPopulateAppContextListAsync != null && methodPopulateAppContextListAsync.ReturnType == typeof(Task))
            {
                _methodPopulateAppContextListAsync= methodPopulateAppContextListAsync;
            }

            foreach (var method in appClazz.GetMethods())
            {
                if (method == _methodPopulateAppInfo || method == _methodPopulateAppContextListAsync)
                {
                    continue;
                }

                // Drops methods declared by object and special names such as property getters, so
                // get_AppId is not callable.
                if (method.DeclaringType == typeof(object) || method.IsSpecialName)
                {
                    continue;
                }

                var methodCall = new MethodCallDelegate(method);
                // Add throws on a repeated signature; for example, Run(int a) and Run(string a)
                // both give "Run:a".
                _methodCallDict.Add(methodCall.Signature, methodCall);
            }
        }

        protected override void PopulateAppInfo(ClientAppInfo appInfo)
        {
            _methodPopulateAppInfo?.Invoke(_app, new object[] { appInfo });
        }

        protected override Task PopulateAppContextListAsync(List<ClientAppContext> appContextList, IJsonValue requestorContext)
        {
            // A missing hook or a null return becomes a completed task, so callers can await
            // either way.
            return (Task)_methodPopulateAppContextListAsync?.Invoke(_app, new object[] { appContextList, requestorContext }) ?? Task.CompletedTask;
        }

        protected override async Task<IJsonValue> InvokeMethodAsync(IMessageContext context, string methodName, IJsonValue methodParam)
        {
            // Parameters are matched by field name, so any value that is not an object is
            // rejected.
            if (methodParam.ValueType != JsonValueType.Object)
            {
                this.Log?.Error("Parameter not in json object format: " + methodParam.SerializeToString());
                throw new AppMessageHandlerException(methodName, methodParam, "Parameter not in json object format");
            }
            var jsonParamObj = (JsonObject)methodParam;

            var signature = MethodCallDelegate.GenerateSignature(methodName, jsonParamObj.FieldNames);
            this.Log.Debug("Method signature: " + signature);
            // Extra or missing fields change the signature, so default-valued parameters must
            // still be sent.
            if (!_methodCallDict.TryGetValue(signature, out var methodCallInfo))
            {
                this.Log?.Error("Method not found: " + signature);
                throw new AppMessageHandlerException(methodName, methodParam, "Method not found: " + signature);
            }

            this.Log.Debug("Invoking method: " + signature + "...");
            // Exceptions thrown by Invoke itself arrive wrapped in TargetInvocationException;
            // faults inside a returned task are rethrown unwrapped by the await.
            return await methodCallInfo.InvokeAsync(_app, jsonParamObj);
        }
    }
}
