/*
 * Keeps one ClientInfo per caller address in a table keyed by ClientInfo.GenerateSignature and
 * guarded by locking the table itself. The static constructor seeds it with a loopback client that
 * uses an in-process UpdateOperation.Implementation. UpdateClientInfo adds a RemoteClientInfo for
 * each new remote caller or refreshes the activity time of a known one.
 */
using System;
using System.Collections.Generic;
using System.Net;

using BRIRITOR.Common.OnlineUpdate.UpdateCore;

namespace BRIRITOR.Common.OnlineUpdate.UpdateService {
    static class ClientManager {
        /// <summary>
        /// No member here removes entries, so every client seen stays listed.
        /// </summary>
        static Dictionary<string, ClientInfo> _clientInfoLut = new Dictionary<string, ClientInfo>();

        static ClientManager() {
            LocalClientInfo clientInfo = new LocalClientInfo();
            // Building the local client runs the ClientInfo constructor, so its first health
            // measurement starts here.
            _clientInfoLut[ClientInfo.GenerateSignature(clientInfo.IpAddress)] = clientInfo;
        }

        public static void UpdateClientInfo() {
            IPAddress ipAddress = RemoteUtil.GetRemoteCallerIpAddress();

            // A null address means the call did not come from a remote caller, so local calls
            // change nothing.
            if (ipAddress != null) {
                string clientSignature = ClientInfo.GenerateSignature(ipAddress);

                lock (_clientInfoLut) {
                    //---------------------------------------------
                    // [ ] First time client
                    //---------------------------------------------
                    if (!_clientInfoLut.ContainsKey(clientSignature)) {
                        // Creating the entry starts its health measurement while this lock is
                        // still held.
                        _clientInfoLut[clientSignature] = new RemoteClientInfo(ipAddress);
                    }

                    //---------------------------------------------
                    // [ ] Client already exists
                    //---------------------------------------------
                    else {
                        // A known client only gets a new activity time; its health is not
                        // re-measured here.
                        _clientInfoLut[clientSignature].StampLastActiveTime();
                    }
                }
            }
        }

        public static List<ClientInfo> GetClientInfoList() {
            lock (_clientInfoLut) {
                // Returns a copy, so callers can enumerate it without holding the lock while the
                // table keeps changing.
                return new List<ClientInfo>(_clientInfoLut.Values);
            }
        }

        //#################################################
        //  LocalClientInfo
        //#################################################
        class LocalClientInfo : ClientInfo {
            /// <summary>
            /// Static, so the implementation is created on the first request and shared by every
            /// LocalClientInfo.
            /// </summary>
            static IUpdateOperation _updateOperation;

            public LocalClientInfo()
                : base(IPAddress.Loopback) {
            }

            /// <summary>
            /// Always the current time, so the local client never appears idle.
            /// </summary>
            override public DateTime LastActiveTime {
                get { return DateTime.Now; }
            }
            override protected IUpdateOperation GetClientUpdateOperation() {
                if (_updateOperation == null) { _updateOperation = new UpdateOperation.Implementation(); }
                return _updateOperation;
            }
        }

        //#################################################
        //  RemoteClientInfo
        //#################################################
        class RemoteClientInfo : ClientInfo {
            public RemoteClientInfo(IPAddress ipAddress)
                : base(ipAddress) {
            }

            override protected IUpdateOperation GetClientUpdateOperation() {
                // Looked up by address text on every call rather than cached.
                return UpdateOperation.GetRemoteUpdateOperation(IpAddress.ToString());
            }
        }
    }
}
