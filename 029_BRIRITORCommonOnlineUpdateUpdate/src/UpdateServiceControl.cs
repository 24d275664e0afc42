using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels.Tcp;
using System.Security.AccessControl;
using System.Web;
using System.Web.UI;
using Jayrock.Json;
using System.ServiceProcess;
using BRIRITOR.Common.OnlineUpdate.UpdateCore;

namespace BRIRITOR.Common.OnlineUpdate.UpdateService
{
    /// <summary>
    /// UpdateServiceControl class: Provides methods for starting and stopping the service.
    /// </summary>
    class UpdateServiceControl : MarshalByRefObject
    {
        #region Static Methods
        public static void StartService(string[] args)
        {
            Log.Initialize();

            Log.Verbose("[UpdateService] Starting service...");

            // Initialize global objects.
            Global.Initialize();

            // Initialize UpdatePackageManager
            UpdatePackageManager.Initialize();

            try
            {
                // Register TCP channel.
                _channel = RemoteUtil.RegisterTcpChannel(UpdateOperation.ServerPort, 60000, null);
                Log.Verbose("[UpdateService] Listening to port: " + UpdateOperation.ServerPort.ToString());

                // Update CustomErrorMode
                string customErrorsMode = ConfigurationManager.AppSettings["ServerCustomErrorsMode"];
                if (!string.IsNullOrEmpty(customErrorsMode))
                {
                    switch (customErrorsMode.ToLower())
                    {
                        case "on":
                            RemotingConfiguration.CustomErrorsMode = CustomErrorsModes.On;
                            break;
                        case "off":
                            RemotingConfiguration.CustomErrorsMode = CustomErrorsModes.Off;
                            break;
                        case "remoteonly":
                            RemotingConfiguration.CustomErrorsMode = CustomErrorsModes.RemoteOnly;
                            break;
                    }
                }

                // Register WellKnownObjects.
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(UpdateCore.UpdateOperation.Implementation),
                    "SageBRIRITORUpdateOperation.rem", WellKnownObjectMode.SingleCall);
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(UpdateServiceControl.Implementation),
                    "SageBRIRITORUpdateService.rem", WellKnownObjectMode.SingleCall);

                Log.Verbose("[UpdateService] Service started.");
            }
            catch (Exception ex)
            {
                Log.Error("[UpdateService] Exception Error: " + ex.ToString());
                throw;
            }
        }

        public static void StopService()
        {
            Log.Verbose("[UpdateService] Stopping service...");

            // Unregister TCP channel.
            if (_channel != null)
            {
                try
                {
                    RemoteUtil.UnregisterTcpChannel(_channel);
                    _channel = null;
                }
                catch (Exception ex)
                {
                    Log.Warning("[UpdateService] Failed to unregister channel: " + ex.ToString());
                }
            }

            // Uninitialize UpdatePackageManager
            UpdatePackageManager.Uninitialize();

            // Uninitialize global objects.
            Global.Uninitialize();

            Log.Verbose("[UpdateService] Service stopped.");
            Log.Uninitialize();
        }

        public void Start(string[] args)
        {
            UpdateServiceControl.StartService(args);
        }

        public void Stop()
        {
            UpdateServiceControl.StopService();
        }
        #endregion

        #region InitializeLifetimeService Override
        /// <summary>
        /// Obtains a lifetime service object to control the lifetime
        /// policy for this instance.
        /// </summary>
        /// <returns>
        /// Always returns <see langword="null"/> to indicate that this
        /// instance should live forever.
        /// </returns>
        public override object InitializeLifetimeService()
        {
            // ユーザインタフェースの背後にサービスが実装されていない限りは、
            // このインスタンスが有効期限切れになることがないよう、Null 参照を返します。
            return null;
        }
        #endregion

        #region UpdateServiceControl.Implementation Class

        /// <summary>
        /// IUpdateService implementation.
        /// </summary>
        class Implementation : MarshalByRefObject, IUpdateService2
        {
            #region Implementation of IUpdateService

            const int VERSION_NUMBER = 2;
            public UpdateServiceVersionInfo GetVersionInfo()
            {
                try
                {
                    Log.Verbose("[UpdateService] Request from {0}: GetVersionInfo()", DispGetCallerIpText());

                    // Increment request counter for the new client.
                    ClientManager.UpdateClientInfo();

                    return new UpdateServiceVersionInfo(this.GetType(), VERSION_NUMBER);
                }
                catch (Exception ex)
                {
                    Log.Error("[UpdateService] Error serving request from {0}: GetVersionInfo(): {1}", DispGetCallerIpText(), ex);
                    throw;
                }
            }

            public UpdateCatalog GetCatalog(string sno, string productCode, string versionMajor,
                string versionMinor, string versionBuild, string versionRevision)
            {
                // IUpdateService.GetCatalog(6 params) is equivalent to IUpdateService2.GetCatalog(7 params).
                return new UpdateCatalog(GetCatalog(sno, productCode, versionMajor, versionMinor, versionBuild, versionRevision, null));
            }

            public string GetCatalog(string sno, string productCode,
                string versionMajor, string versionMinor, string versionBuild, string versionRevision, string hotfixNumber)
            {
                try
                {
                    Log.Verbose("[UpdateService] Request from {0}: GetCatalog({1}, {2}, {3}, {4}, {5}, {6}, {7})",
                        DispGetCallerIpText(), sno, productCode, versionMajor, versionMinor, versionBuild, versionRevision,
                        hotfixNumber == null ? "<null>" : hotfixNumber);

                    // Increment request counter for the new client.
                    ClientManager.UpdateClientInfo();

                    NameValueCollection param = new NameValueCollection();
                    param["product_code"] = productCode;
                    param["ver_major"] = versionMajor;
                    param["ver_minor"] = versionMinor;
                    param["ver_sr"] = versionBuild;
                    param["ver_build"] = versionRevision;
                    if (hotfixNumber != null)
                    {
                        param["hotfix_number"] = hotfixNumber;
                    }
                    param["SNO"] = sno;
                    param["hardware_key"] = "";

                    Exception exception = null;

                    // Try all available update operations.
                    foreach (IUpdateOperation updateOperation in AllActiveUpdateOperations())
                    {
                        try
                        {
                            return GetCatalogJsonString(updateOperation, param);
                        }
                        catch (Exception ex)
                        {
                            if (exception == null)
                                exception = ex; // Save exception occured for the first update operation.
                        }
                    }

                    // All tried update operations failed. Without any, fall back to UpdateOperation to get catalog.
                    if (exception != null)
                        throw new Exception("Failed to get catalog.", exception);

                    return GetCatalogJsonString(new UpdateCore.UpdateOperation.Implementation(), param);
                }
                catch (Exception ex)
                {
                    Log.Error("[UpdateService] Error serving request from {0}: GetCatalog({1}, {2}, {3}, {4}, {5}, {6}, {7}): {8}",
                        DispGetCallerIpText(), sno, productCode, versionMajor, versionMinor, versionBuild, versionRevision,
                        hotfixNumber == null ? "<null>" : hotfixNumber, ex);
                    throw;
                }
            }

            public UpdateResource GetResource(string requestJsonText)
            {
                try
                {
                    Log.Verbose("[UpdateService] Request from {0}: GetResource({1})", DispGetCallerIpText(), requestJsonText);

                    // Increment request counter for the new client.
                    ClientManager.UpdateClientInfo();

                    JsonObject requestJsonObj = JsonUtil.Import<JsonObject>(requestJsonText);
                    JsonObject updateCatalogEntryJsonObj = JsonUtil.GetJsonElement<JsonObject>(requestJsonObj, "UpdateCatalog.Entry");
                    string sno = JsonUtil.GetJsonElement<string>(requestJsonObj, "Sno");
                    return new UpdatePackageResource(UpdatePackageManager.GetUpdatePackage(
                        new UpdateCatalog.Entry(updateCatalogEntryJsonObj)), sno);
                }
                catch (Exception ex)
                {
                    Log.Error("[UpdateService] Error serving request from {0}: GetResource({1}): {2}",
                        DispGetCallerIpText(), requestJsonText, ex);
                    throw;
                }
            }
            #endregion

            private IEnumerable<IUpdateOperation> AllActiveUpdateOperations()
            {
                List<ClientInfo> clientInfoList = ClientManager.GetClientInfoList();
                clientInfoList.Sort(delegate(ClientInfo c1, ClientInfo c2) {
                    if (c1.HasInternetAccess && c2.HasInternetAccess) {
                        DateTime now = DateTime.Now;
                        bool c1Active = (now - c1.LastActiveTime).TotalMinutes < 30;
                        bool c2Active = (now - c2.LastActiveTime).TotalMinutes < 30;
                        if (c1Active && c2Active) {
                            if (c1.InternetLatency < c2.InternetLatency)
                                return -1;
                            if (c1.InternetLatency > c2.InternetLatency)
                                return 1;
                        } else {
                            if (c1Active)
                                return -1;
                            if (c2Active)
                                return 1;
                        }
                    } else {
                        if (c1.HasInternetAccess)
                            return -1;
                        if (c2.HasInternetAccess)
                            return 1;
                    }
                    if (c1.LastActiveTime > c2.LastActiveTime)
                        return -1;
                    if (c1.LastActiveTime < c2.LastActiveTime)
                        return 1;
                    return 0;
                });

                foreach (ClientInfo clientInfo in clientInfoList) {
                    if (!clientInfo.MeasuringInternetHealth) {
                        if (clientInfo.ClientUpdateOperation != null && clientInfo.HasInternetAccess) {
                            yield return clientInfo.ClientUpdateOperation;
                        } else {
                            clientInfo.MeasureInternetHealth();
                        }
                    }
                }
            }

            private string GetCatalogJsonString(IUpdateOperation updateOperation, NameValueCollection param)
            {
                GetCatalogServerResult serverResult = new GetCatalogServerResult(
                    updateOperation.PostRequest(Global.UrlGetUpdateCatalog, param));

                return serverResult.UpdateCatalogJsonString;
            }

            private class GetCatalogServerResult : ServerResultBase
            {
                private string _updateCatalogJsonString;
                public string UpdateCatalogJsonString { get { return _updateCatalogJsonString; } }

                public GetCatalogServerResult(string serverResultString) : base(serverResultString)
                {
                    _updateCatalogJsonString = JsonUtil.GetJsonElement<JsonArray>(JsonObj, "catalog").ToString();
                }
            }

            static string DispGetCallerIpText()
            {
                IPAddress ipAddress = RemoteUtil.GetRemoteCallerIpAddress();
                if (ipAddress != null)
                    return String.Format("'{0}'", ipAddress.ToString());
                else
                    return "local caller";
            }
        }
        #endregion

        /// <summary>
        /// TCP channel instance
        /// </summary>
        static TcpChannel _channel = null;
    }
}
