using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace BRIRITOR.Common.OnlineUpdate.UpdateCore
{
    public static class UpdateService
    {
        private static object _resLock = new object();

        private static volatile IUpdateService _instance = null;

        private static IUpdateService2 _instance2 = null;

        private static string _serverHost = string.Empty;

        private static bool _initialized = false;

        private static IUpdateService Instance {
            get {
                EnsureInstantiation();
                return _instance;
            }
        }

        private static IUpdateService2 Instance2 {
            get {
                EnsureInstantiation();
                return _instance2;
            }
        }

        public static string ServerHost {
            get { return _serverHost; }
            set {
                if (_serverHost != value) {
                    lock (_resLock) {
                        _serverHost = value;
                        _instance = null;
                    }
                }
            }
        }

        static UpdateService() {
            if (!_initialized) {
                _initialized = true;
                RemoteUtil.RegisterTcpChannel(null, 60000, null);
            }
        }

        public static void Initialize() {
        }

        public static void Initialize(string serverHost) {
            ServerHost = serverHost;
        }

        public static IUpdateService GetRemoteUpdateService(string serverHost) {
            if (string.IsNullOrEmpty(serverHost)) {
                serverHost = "127.0.0.1";
            }

            return RemoteUtil.ActivateRemoteObject<IUpdateService>(serverHost, UpdateOperation.ServerPort, "SageBRIRITORUpdateService");
        }

        public static UpdateServiceVersionInfo GetVersionInfo() {
            return Instance.GetVersionInfo();
        }

        public static UpdateCatalog GetCatalog(string sno, string productCode, string versionMajor, string versionMinor, string versionBuild, string versionRevision) {
            if (Instance2 != null) {
                return new UpdateCatalog(Instance2.GetCatalog(sno, productCode, versionMajor, versionMinor, versionBuild, versionRevision, null));
            }

            return Instance.GetCatalog(sno, productCode, versionMajor, versionMinor, versionBuild, versionRevision);
        }

        public static UpdateCatalog GetCatalog(string sno, string productCode, string versionMajor, string versionMinor, string versionBuild, string versionRevision, string hotfixNumber) {
            if (Instance2 != null) {
                return new UpdateCatalog(Instance2.GetCatalog(sno, productCode, versionMajor, versionMinor, versionBuild, versionRevision, hotfixNumber));
            }

            // Return an empty result as it is not supported for hotfix
            return new UpdateCatalog("[]");
        }

        public static UpdateResource GetResource(string requestJsonText) {
            return Instance.GetResource(requestJsonText);
        }

        private static void EnsureInstantiation() {
            if (_instance == null) {
                lock (_resLock) {
                    if (_instance == null) {
                        IUpdateService instance = GetRemoteUpdateService(_serverHost);
                        IUpdateService2 instance2 = null;
                        string[] interfaceNames = instance.GetVersionInfo().InterfaceNames;
                        foreach (string name in interfaceNames) {
                            if (name.Equals(typeof(IUpdateService2).FullName)) {
                                instance2 = instance as IUpdateService2;
                                break;
                            }
                        }

                        _instance2 = instance2;
                        _instance = instance;
                    }
                }
            }
        }
    }
}
