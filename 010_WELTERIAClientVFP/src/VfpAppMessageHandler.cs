/*
 * Exposes the methods of a VFP COM server as RPC methods of a client app. The constructor can
 * register the server DLL, then creates a ComDispatcher for the ProgID. For each method not
 * prefixed "Welteria", it builds one invoker per call convention. The invoker's parameter builders
 * fill each argument either from a host value matched by parameter name or from the request
 * parameter. InvokeMethodAsync picks the first convention that accepts the request's JSON shape,
 * maps the JSON to VFP data, calls the method and maps the result back to JSON. Optional
 * WelteriaSys hooks fill app info and app contexts through fluent configurators, and disposal
 * releases the server and can unregister it.
 */
using WELTERIA.Client.MessageHandlers;
using WELTERIA.Core;
using WELTERIA.Core.Configuration;
using WELTERIA.Core.Text;
using WELTERIA.Core.Text.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace WELTERIA.Client.VFP
{
    public partial class VfpAppMessageHandler : AppMessageHandler, IDisposable
    {
        #region Nested Types
        /// <summary>
        /// Reads positional args. args[0] is the ProgID and is required: an empty array throws.
        /// args[1] is an optional DLL path to register. args[2] turns on unregistration when it
        /// equals "AutoUnreg" in any case. Example: ["App.Server", "app.dll", "autounreg"]
        /// registers app.dll and unregisters it on dispose.
        /// </summary>
        public class Factory : IMessageHandlerFactory
        {
            public IMessageHandler Create(ILog log, AppConfig config, string[] args)
            {
                var progId = args[0];
                var autoRegComFilepath = args.Length > 1 ? args[1] : null;
                var autoUnregCom = args.Length > 2 ? args[2].Equals("AutoUnreg", StringComparison.OrdinalIgnoreCase) : false;
                return new VfpAppMessageHandler(log, config, progId, autoRegComFilepath, autoUnregCom);
            }
        }

        /// <summary>
        /// Parameterless stdcall shape of the DllRegisterServer and DllUnregisterServer entry
        /// points. RegisterUnregisterVfpDll treats the returned value as a status where zero means
        /// success.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate uint DllRegUnRegAPI();

        /// <summary>
        /// A convention decides from the method name and the JSON shape of the parameter whether it
        /// handles a call, and supplies the invoker built for that method.
        /// </summary>
        private interface IMethodCallConvention
        {
            IEnumerable<IParamBuilder> CreateParamBuilders(ParameterInfo[] paramInfoArr, Dictionary<string, IParamBuilder> systemParamBuilderDict);
            bool TryGetMethodInvoker(IMessageContext context, string methodName, IJsonValue methodParam, out MethodInvoker invoker);
        }

        /// <summary>
        /// Produces one COM argument from the per-call context and the request parameter, which has
        /// already been mapped to VFP data.
        /// </summary>
        private interface IParamBuilder
        {
            object BuildParam(VfpMessageContext vfpContext, object vfpMethodParam);
        }

        /// <summary>
        /// Handed to the WelteriaSysPopulateAppInfo hook. Each setter writes straight into the
        /// ClientAppInfo passed in and returns itself so calls can be chained.
        /// </summary>
        private class VfpAppInfoConfigurator : IVfpAppInfoSetter
        {
            private readonly ClientAppInfo _appInfo;

            public IVfpLogger Log { get; }

            public VfpAppInfoConfigurator(ILog log, ClientAppInfo appInfo)
            {
                _appInfo = appInfo;
                Log = new VfpLogger(log);
            }

            public IVfpAppInfoSetter SetAppName(string appName)
            {
                _appInfo.AppName = appName;
                return this;
            }

            public IVfpAppInfoSetter AddAppType(string appType)
            {
                _appInfo.AppTypes.Add(appType);
                return this;
            }

            public IVfpAppInfoSetter SetState(object vfpData)
            {
                // Replaces any earlier state with the VFP value mapped to JSON through
                // VfpDataMapper.
                _appInfo.AppState = VfpDataMapper.MapToJson(vfpData);
                return this;
            }
        }

        /// <summary>
        /// Handed to the WelteriaSysPopulateAppContextList hook. It appends contexts to the
        /// caller's list and gives the hook the requestor's context as VFP data.
        /// </summary>
        private class VfpAppContextListConfigurator : IVfpAppContextListSetter
        {
            private readonly List<ClientAppContext> _appContextList;

            public IVfpLogger Log { get; }

            public object RequestorContext { get; }

            public VfpAppContextListConfigurator(ILog log, List<ClientAppContext> appContextList, IJsonValue requestorContext)
            {
                _appContextList = appContextList;
                Log = new VfpLogger(log);
                // Mapped once at construction, so the hook reads VFP data rather than JSON.
                RequestorContext = VfpDataMapper.MapFrom(requestorContext);
            }

            /// <summary>
            /// Each call appends a new context, even when the id repeats. The returned setter edits
            /// only that context and shares this configurator's logger.
            /// </summary>
            public IVfpAppContextSetter AddAppContext(string contextId, string contextName, string contextType)
            {
                var appContext = new ClientAppContext
                {
                    ContextId = contextId,
                    ContextName = contextName
                };
                appContext.ContextTypes.Add(contextType);
                _appContextList.Add(appContext);
                return new VfpAppContextConfigurator(Log, appContext);
            }

            private class VfpAppContextConfigurator : IVfpAppContextSetter
            {
                private readonly ClientAppContext _appContext;

                public IVfpLogger Log { get; }

                public VfpAppContextConfigurator(IVfpLogger vfpLogger, ClientAppContext appContext)
                {
                    _appContext = appContext;
                    Log = vfpLogger;
                }

                public IVfpAppContextSetter AddContextType(string contextType)
                {
                    _appContext.ContextTypes.Add(contextType);
                    return this;
                }

                public IVfpAppContextSetter SetData(object vfpData)
                {
                    _appContext.ContextState = VfpDataMapper.MapToJson(vfpData);
                    return this;
                }
            }
        }

        /// <summary>
        /// Handles calls whose parameter is a JSON object, reading ordinary arguments by parameter
        /// name.
        /// </summary>
        private class NamedParamMethodCallConvention : IMethodCallConvention
        {
            /// <summary>
            /// Keys ignore case like the dispatcher's table. Add cannot collide here, because the
            /// dispatcher already keyed method names case-insensitively.
            /// </summary>
            private Dictionary<string, MethodInvoker> _methodInvokerDict = new Dictionary<string, MethodInvoker>(StringComparer.OrdinalIgnoreCase);

            public NamedParamMethodCallConvention(IEnumerable<MethodInfo> methodInfos, Dictionary<string, IParamBuilder> systemParamBuilderDict)
            {
                foreach (var methodInfo in methodInfos)
                {
                    var invoker = new MethodInvoker(methodInfo.Name, CreateParamBuilders(methodInfo.GetParameters(), systemParamBuilderDict).ToArray());
                    _methodInvokerDict.Add(invoker.MethodName, invoker);
                }
            }

            /// <summary>
            /// System names win: a COM parameter named welteriaLogger gets the logger even if the
            /// request object has that key. Example: for (welteriaContext, customerId) this yields
            /// the context builder, then a NamedParamBuilder that reads customerId.
            /// </summary>
            public IEnumerable<IParamBuilder> CreateParamBuilders(ParameterInfo[] paramInfoArr, Dictionary<string, IParamBuilder> systemParamBuilderDict)
            {
                foreach (var paramInfo in paramInfoArr)
                {
                    if (systemParamBuilderDict.TryGetValue(paramInfo.Name, out var systemParamBuilder))
                    {
                        yield return systemParamBuilder;
                    }
                    else
                    {
                        yield return new NamedParamBuilder(paramInfo.Name);
                    }
                }
            }

            /// <summary>
            /// Only the JSON shape and the method name are checked; the context is not used.
            /// Returning false lets the next convention in the array try.
            /// </summary>
            public bool TryGetMethodInvoker(IMessageContext context, string methodName, IJsonValue methodParam, out MethodInvoker invoker)
            {
                if (methodParam is JsonObject)
                {
                    return _methodInvokerDict.TryGetValue(methodName, out invoker);
                }
                invoker = null;
                return false;
            }
        }

        /// <summary>
        /// Handles calls whose parameter is a JSON array, taking ordinary arguments by position.
        /// </summary>
        private class SequenceParamMethodCallConvention : IMethodCallConvention
        {
            private Dictionary<string, MethodInvoker> _methodInvokerDict = new Dictionary<string, MethodInvoker>(StringComparer.OrdinalIgnoreCase);

            public SequenceParamMethodCallConvention(IEnumerable<MethodInfo> methodInfos, Dictionary<string, IParamBuilder> systemParamBuilderDict)
            {
                foreach (var methodInfo in methodInfos)
                {
                    var invoker = new MethodInvoker(methodInfo.Name, CreateParamBuilders(methodInfo.GetParameters(), systemParamBuilderDict).ToArray());
                    _methodInvokerDict.Add(invoker.MethodName, invoker);
                }
            }

            public IEnumerable<IParamBuilder> CreateParamBuilders(ParameterInfo[] paramInfoArr, Dictionary<string, IParamBuilder> systemParamBuilderDict)
            {
                var paramIndex = 0;
                foreach (var paramInfo in paramInfoArr)
                {
                    if (systemParamBuilderDict.TryGetValue(paramInfo.Name, out var systemParamBuilder))
                    {
                        yield return systemParamBuilder;
                    }
                    else
                    {
                        // The index counts only ordinary parameters, so system ones don't use
                        // array slots; for (welteriaContext, a, b) a takes item 0 and b item 1.
                        yield return new IndexedParamBuilder(paramIndex++);
                    }
                }
            }

            /// <summary>
            /// Because of the shape test, a request matches at most one of the two conventions.
            /// Other JSON values, such as a string or a number, match neither.
            /// </summary>
            public bool TryGetMethodInvoker(IMessageContext context, string methodName, IJsonValue methodParam, out MethodInvoker invoker)
            {
                if (methodParam is JsonArray)
                {
                    return _methodInvokerDict.TryGetValue(methodName, out invoker);
                }
                invoker = null;
                return false;
            }
        }

        /// <summary>
        /// Holds one builder per COM parameter, in declaration order. The call is passed
        /// positionally, so this order must line up with the method's signature.
        /// </summary>
        private class MethodInvoker
        {
            private readonly IParamBuilder[] _paramBuilderArr;

            public string MethodName { get; }

            public MethodInvoker(string methodName, IParamBuilder[] paramBuilderArr)
            {
                MethodName = methodName;
                _paramBuilderArr = paramBuilderArr;
            }

            /// <summary>
            /// The builders run again on every call, so context-dependent arguments come from the
            /// current call.
            /// </summary>
            public object Invoke(ComDispatcher comObj, VfpMessageContext vfpContext, object vfpMethodParam)
            {
                return comObj.InvokeMethod(
                    MethodName,
                    _paramBuilderArr.Select(b => b.BuildParam(vfpContext, vfpMethodParam)).ToArray());
            }
        }

        /// <summary>
        /// Base for arguments the host supplies. ParamName is matched, ignoring case, against COM
        /// parameter names.
        /// </summary>
        private abstract class SysParamBuilder : IParamBuilder
        {
            public string ParamName { get; }
            public SysParamBuilder(string paramName) => ParamName = paramName;
            public abstract object BuildParam(VfpMessageContext vfpContext, object vfpMethodParam);
        }

        private class ContextParamBuilder : SysParamBuilder
        {
            /// <summary>
            /// The default name is welteriaContext. The constructor also builds one named
            /// welteriaMessageContext, so either parameter name receives the same wrapped context.
            /// </summary>
            public ContextParamBuilder(string paramName = "welteriaContext") : base(paramName) { }
            public override object BuildParam(VfpMessageContext vfpContext, object vfpMethodParam) => vfpContext;
        }

        private class AppContextParamBuilder : SysParamBuilder
        {
            public AppContextParamBuilder() : base("welteriaAppContext") { }
            public override object BuildParam(VfpMessageContext vfpContext, object vfpMethodParam) => vfpContext.Request.Headers.AppContext;
        }

        private class AppContextIdParamBuilder : SysParamBuilder
        {
            public AppContextIdParamBuilder() : base("welteriaAppContextId") { }
            public override object BuildParam(VfpMessageContext vfpContext, object vfpMethodParam) => vfpContext.Request.Headers.AppContextId;
        }

        private class UserInfoParamBuilder : SysParamBuilder
        {
            public UserInfoParamBuilder() : base("welteriaUserInfo") { }
            public override object BuildParam(VfpMessageContext vfpContext, object vfpMethodParam) => vfpContext.Request.Headers.UserInfo;
        }

        /// <summary>
        /// Passes the whole mapped request parameter, for methods that read it themselves.
        /// </summary>
        private class MethodParamBuilder : SysParamBuilder
        {
            public MethodParamBuilder() : base("welteriaRpcParam") { }
            public override object BuildParam(VfpMessageContext vfpContext, object vfpMethodParam) => vfpMethodParam;
        }

        /// <summary>
        /// Returns the same instance on every call, so the logger and response factory are shared
        /// across all invocations.
        /// </summary>
        private class FixParamBuilder<T> : SysParamBuilder
        {
            private readonly T _paramValue;

            public FixParamBuilder(string paramName, T paramValue) : base(paramName)
            {
                _paramValue = paramValue;
            }

            public override object BuildParam(VfpMessageContext vfpContext, object vfpMethodParam) => _paramValue;
        }

        /// <summary>
        /// Runs the factory on every build, so the value comes from the current call's context
        /// rather than being fixed at construction.
        /// </summary>
        private class InstanceParamBuilder<T> : SysParamBuilder
        {
            private readonly Func<VfpMessageContext, object, T> _instanceCreator;

            public InstanceParamBuilder(string paramName, Func<VfpMessageContext, object, T> instanceCreator) : base(paramName)
            {
                _instanceCreator = instanceCreator;
            }

            public override object BuildParam(VfpMessageContext vfpContext, object vfpMethodParam) => _instanceCreator(vfpContext, vfpMethodParam);
        }

        private class NamedParamBuilder : IParamBuilder
        {
            private readonly string _paramName;

            public NamedParamBuilder(string paramName)
            {
                _paramName = paramName;
            }

            /// <summary>
            /// A missing key throws MissingFieldException, and a parameter that is not a VFP object
            /// throws ArgumentException. InvokeMethodAsync catches neither, since it only catches
            /// MissingMethodException.
            /// </summary>
            public object BuildParam(VfpMessageContext vfpContext, object vfpMethodParam)
            {
                if (vfpMethodParam is IVfpObject vfpObj)
                {
                    if (vfpObj.ContainsKey(_paramName))
                        return vfpObj.GetData(_paramName);

                    throw new MissingFieldException(vfpObj.GetType().Name, _paramName);
                }
                throw new ArgumentException("Param is not a vfp object: " + vfpMethodParam.GetType().Name, nameof(vfpMethodParam));
            }
        }

        private class IndexedParamBuilder : IParamBuilder
        {
            private readonly int _paramIndex;

            public IndexedParamBuilder(int paramIndex)
            {
                _paramIndex = paramIndex;
            }

            /// <summary>
            /// Example: for the parameter [5] and a method (a, b), a reads item 0. The index for b
            /// is 1, which is not below Count 1, so IndexOutOfRangeException is thrown. Items
            /// beyond the parameter count are ignored.
            /// </summary>
            public object BuildParam(VfpMessageContext vfpContext, object vfpMethodParam)
            {
                if (vfpMethodParam is IVfpList vfpList)
                {
                    if (_paramIndex < vfpList.Count)
                        return vfpList.GetData(_paramIndex);

                    throw new IndexOutOfRangeException();
                }
                throw new ArgumentException("Param is not a vfp list: " + vfpMethodParam.GetType().Name, nameof(vfpMethodParam));
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Library and procedure names are marshalled as ANSI strings through LPStr.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "LoadLibrary")]
        [PreserveSig]
        private static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string strLibraryName);

        [DllImport("Kernel32.dll", EntryPoint = "FreeLibrary")]
        [PreserveSig]
        private static extern int FreeLibrary([In] IntPtr hModule);

        [DllImport("Kernel32.dll", EntryPoint = "GetProcAddress")]
        [PreserveSig]
        private static extern IntPtr GetProcAddress([In] IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)][In] string lpProcName);
        #endregion

        #region Fields
        /// <summary>
        /// Absolute path of the DLL that was registered, or null when none was given. OnDispose
        /// uses it again to unregister.
        /// </summary>
        private readonly string _autoRegComFilepath;
        /// <summary>
        /// True only when a path was given and unregistration was requested.
        /// </summary>
        private readonly bool _autoUnregCom;
        /// <summary>
        /// Set to null by OnDispose, which keeps the disposal steps from running twice.
        /// </summary>
        private ComDispatcher _vfpDispatcher;
        /// <summary>
        /// Tried in array order by InvokeMethodAsync.
        /// </summary>
        private readonly IMethodCallConvention[] _callConventionArr;
        #endregion

        #region Protected Properties
        protected override ILog Log { get; }
        public override string AppId { get; }
        #endregion

        #region Public Constructores
        public VfpAppMessageHandler(ILog log, AppConfig config, string progId, string autoRegComFilepath, bool autoUnregCom)
        {
            // A relative path is resolved against the configured base path, or the working
            // directory if none is configured. Registration runs before the ComDispatcher is
            // created, so the ProgID can be resolved from it.
            if (autoRegComFilepath.NotBlank())
            {
                _autoRegComFilepath = autoRegComFilepath;
                if (!Path.IsPathRooted(_autoRegComFilepath))
                {
                    _autoRegComFilepath = Path.Combine(
                        config.GetDefaultBasePathOrDefault(Environment.CurrentDirectory), 
                        _autoRegComFilepath);
                }
                RunComServerAction<DllRegUnRegAPI>(_autoRegComFilepath, "DllRegisterServer", RegisterUnregisterVfpDll);
                _autoUnregCom = autoUnregCom;
            }
            else
            {
                _autoRegComFilepath = null;
                _autoUnregCom = false;
            }
            // Throws if the ProgID cannot be resolved or the created object lacks IDispatch.
            _vfpDispatcher = new ComDispatcher(progId);
            AppId = progId;
            Log = log.Root.CreateSubLog(AppId);

            // These ten builders all have distinct names; a repeated name would make
            // SysParamBuilderDictCreator throw.
            var vfpLogParamBuilder = new FixParamBuilder<IVfpLogger>("welteriaLogger", new VfpLogger(Log));
            var vfpResponseFactoryParamBuilder = new FixParamBuilder<IVfpResponseFactory>("welteriaResponseFactory", new VfpResponseFactory());
            // The two response builders create a writer from the current call's response each time
            // they run.
            var responseObjBuilder = new InstanceParamBuilder<IVfpObjectWriter>("welteriaResponseObject", (vfpContext, vfpMethodParam) => vfpContext.Response.WithObject());
            var responseListBuilder = new InstanceParamBuilder<IVfpListWriter>("welteriaResponseList", (vfpContext, vfpMethodParam) => vfpContext.Response.WithList());
            var vfpContextParamBuilder = new ContextParamBuilder("welteriaMessageContext");
            var contextParamBuilder = new ContextParamBuilder("welteriaContext");
            var appContextParamBuilder = new AppContextParamBuilder();
            var appContextIdParamBuilder = new AppContextIdParamBuilder();
            var userInfoParamBuilder = new UserInfoParamBuilder();
            var methodParamBuilder = new MethodParamBuilder();

            var rpcMethodInfos = new List<MethodInfo>();
            foreach (var methodInfo in _vfpDispatcher.MethodInfos)
            {
                // Methods prefixed "Welteria" are host hooks and are never callable as RPC methods.
                if (!methodInfo.Name.StartsWith("Welteria", StringComparison.OrdinalIgnoreCase))
                {
                    rpcMethodInfos.Add(methodInfo);
                }
            }

            _callConventionArr = GetSupportedCallConventions(
                rpcMethodInfos,
                vfpLogParamBuilder,
                vfpResponseFactoryParamBuilder,
                responseObjBuilder,
                responseListBuilder,
                vfpContextParamBuilder,
                contextParamBuilder,
                appContextParamBuilder,
                appContextIdParamBuilder,
                userInfoParamBuilder,
                methodParamBuilder).ToArray();
        }
        /// <summary>
        /// Runs the disposal steps only while the dispatcher is still set. The COM object is
        /// released before the DLL is unregistered.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            if (_vfpDispatcher != null)
            {
                _vfpDispatcher.Dispose();
                _vfpDispatcher = null;
                if (!string.IsNullOrEmpty(_autoRegComFilepath) && _autoUnregCom)
                {
                    RunComServerAction<DllRegUnRegAPI>(_autoRegComFilepath, "DllUnregisterServer", RegisterUnregisterVfpDll);
                }
                Log.Debug("Disposed");
            }
            base.OnDispose(disposing);
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// The hook is optional: TryInvokeMethod skips it when the server lacks
        /// WelteriaSysPopulateAppInfo, leaving appInfo as passed in. Its return value is ignored.
        /// </summary>
        protected override void PopulateAppInfo(ClientAppInfo appInfo)
        {
            var responseFactory = new VfpResponseFactory();
            var appInfoConfigurator = new VfpAppInfoConfigurator(Log, appInfo);
            _vfpDispatcher.TryInvokeMethod(
                "WelteriaSysPopulateAppInfo", 
                out var _, 
                appInfoConfigurator, 
                responseFactory);
        }

        /// <summary>
        /// The hook runs synchronously, so a completed task is returned; it follows the same
        /// optional-hook rule as PopulateAppInfo.
        /// </summary>
        protected override Task PopulateAppContextListAsync(List<ClientAppContext> appContextList, IJsonValue requestorContext)
        {
            var responseFactory = new VfpResponseFactory();
            var appContextListConfigurator = new VfpAppContextListConfigurator(Log, appContextList, requestorContext);
            _vfpDispatcher.TryInvokeMethod(
                "WelteriaSysPopulateAppContextList",
                out var _,
                appContextListConfigurator,
                responseFactory);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The first convention that matches runs, and no later one is tried. When the method
        /// filled ResponseData, for example through a response writer, that becomes the result;
        /// otherwise its return value does.
        /// </summary>
        protected override Task<IJsonValue> InvokeMethodAsync(IMessageContext context, string methodName, IJsonValue methodParam)
        {
            try
            {
                foreach (var convention in _callConventionArr)
                {
                    if (convention.TryGetMethodInvoker(context, methodName, methodParam, out var invoker))
                    {
                        var vfpContext = new VfpMessageContext(context);
                        var vfpMethodParam = VfpDataMapper.MapFrom(methodParam);
                        var vfpResult = invoker.Invoke(_vfpDispatcher, vfpContext, vfpMethodParam);
                        if (vfpContext.ResponseData != null)
                        {
                            return Task.FromResult(VfpDataMapper.MapToJson(vfpContext.ResponseData));
                        }
                        else
                        {
                            return Task.FromResult(VfpDataMapper.MapToJson(vfpResult));
                        }
                    }
                }
            }
            catch(MissingMethodException mme)
            {
                // A MissingMethodException raised during the call is rethrown with the method name
                // and parameter attached.
                throw new AppMessageHandlerException(methodName, methodParam, mme.Message);
            }
            // Reached when no convention matched the name and shape. This throw is outside the
            // try, so it propagates unwrapped.
            throw new MissingMethodException(AppId, methodName);
        }
        #endregion

        #region Static Members
        // Supported calling convention precedence:
        //   1.  MethodName({ welteriaParamName: welteriaValue, vfpParamName: vfpValue })
        //   2.  MethodName([ welteriaParamValue, vfpParamValue ])
        private static IEnumerable<IMethodCallConvention> GetSupportedCallConventions(
            IEnumerable<MethodInfo> rpcMethodInfos,
            params SysParamBuilder[] sysParamBuilders)
        {
            // Both conventions share one case-insensitive dictionary of system builders.
            var sysParamBuilderDict = SysParamBuilderDictCreator(sysParamBuilders);
            yield return new NamedParamMethodCallConvention(rpcMethodInfos, sysParamBuilderDict);
            yield return new SequenceParamMethodCallConvention(rpcMethodInfos, sysParamBuilderDict);
        }
        /// <summary>
        /// Add throws on a repeated ParamName, including names that differ only in case.
        /// </summary>
        private static Dictionary<string, IParamBuilder> SysParamBuilderDictCreator(params SysParamBuilder[] sysParamBuilders)
        {
            var sysParamBuilderDict = new Dictionary<string, IParamBuilder>(StringComparer.OrdinalIgnoreCase);
            foreach (var sysParamBuilder in sysParamBuilders)
            {
                sysParamBuilderDict.Add(sysParamBuilder.ParamName, sysParamBuilder);
            }
            return sysParamBuilderDict;
        }

        /// <summary>
        /// Any non-zero result throws a COMException with the code in uppercase hex, so a failed
        /// registration aborts the constructor.
        /// </summary>
        private static void RegisterUnregisterVfpDll(DllRegUnRegAPI delegateAction, string procName)
        {
            var result = delegateAction();
            if (result != 0)
            {
                throw new COMException($"Error executing '{procName}': Error {result:X}");
            }
        }
        #endregion
    }
}
