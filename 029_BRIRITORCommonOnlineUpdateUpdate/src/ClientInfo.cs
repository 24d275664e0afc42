/*
 * Tracks one client of the update service by IP address, together with its last activity time and
 * a background measure of its internet health. The abstract class leaves the real IUpdateOperation
 * to subclasses. The nested InternetHealthWatcher wraps that operation and is what
 * ClientUpdateOperation hands out, so requests made through it are logged and a SocketException
 * clears the health status before being rethrown. Construction stamps the activity time and starts
 * a health measurement at once. That measurement runs on a background thread, times a POST to the
 * latency test URL and sets the latency and access flags. A successful measurement blocks new ones
 * for five minutes, while a failed one resets the status so the next MeasureInternetHealth call
 * can retry immediately.
 */
using System;
using System.Net;

using BRIRITOR.Common.OnlineUpdate.UpdateCore;

namespace BRIRITOR.Common.OnlineUpdate.UpdateService {
    abstract class ClientInfo {
        /// <summary>
        /// Created in the constructor and never replaced. It both runs the health measurements and
        /// serves as the IUpdateOperation handed out by ClientUpdateOperation.
        /// </summary>
        private InternetHealthWatcher _internetHealthWatcher;
        private IPAddress _ipAddress;
        /// <summary>
        /// Local wall-clock time of the last StampLastActiveTime call, first set by the
        /// constructor.
        /// </summary>
        private DateTime _lastActiveTime;

        /// <summary>
        /// Called by the watcher on every request and every latency test, including from the
        /// measuring thread that the base constructor starts. An override therefore can run before
        /// the subclass constructor body has finished.
        /// </summary>
        abstract protected IUpdateOperation GetClientUpdateOperation();

        /// <summary>
        /// The signature is only the address's text form. ClientManager keys its table by it, so
        /// two IPAddress objects with the same text map to one client. A null address throws
        /// NullReferenceException.
        /// </summary>
        public static string GenerateSignature(IPAddress ipAddress) {
            return ipAddress.ToString();
        }
        public IPAddress IpAddress {
            get { return _ipAddress; }
        }
        /// <summary>
        /// Virtual so a subclass can report a different value; LocalClientInfo returns the current
        /// time.
        /// </summary>
        public virtual DateTime LastActiveTime {
            get { return _lastActiveTime; }
        }
        /// <summary>
        /// Returns the wrapper rather than the subclass's operation. Calls through it are therefore
        /// logged, and a SocketException resets the health fields before it propagates.
        /// </summary>
        public IUpdateOperation ClientUpdateOperation {
            get { return _internetHealthWatcher; }
        }
        /// <summary>
        /// True only while a measuring thread exists and is still alive.
        /// </summary>
        public bool MeasuringInternetHealth {
            get { return _internetHealthWatcher.MeasuringHealth; }
        }
        public bool HasInternetAccess {
            get { return _internetHealthWatcher.HasInternetAccess; }
        }
        /// <summary>
        /// TimeSpan.MaxValue until a measurement succeeds, and again after any failure.
        /// </summary>
        public TimeSpan InternetLatency {
            get { return _internetHealthWatcher.Latency; }
        }

        /// <summary>
        /// The address is set before the watcher is built because MeasureHealth reads IpAddress
        /// right away to name its thread. The constructor does not wait for the measurement to
        /// finish.
        /// </summary>
        public ClientInfo(IPAddress ipAddress) {
            //---------------------------------------------
            // [ ] Log
            //---------------------------------------------
            Log.Info("[ClientInfo][{0}] Client info created.", ipAddress);

            //---------------------------------------------
            // [ ] Set fields
            //---------------------------------------------
            _ipAddress = ipAddress;
            StampLastActiveTime();

            //---------------------------------------------
            // [ ] Prepare internet health watcher
            //---------------------------------------------
            _internetHealthWatcher = new InternetHealthWatcher(this);
            // Nothing blocks this first measurement, because the next allowed time starts at
            // DateTime.MinValue.
            MeasureInternetHealth();
        }
        /// <summary>
        /// Can be called repeatedly. It does nothing while a measurement is running or during the
        /// five minutes after a successful one.
        /// </summary>
        public void MeasureInternetHealth() {
            _internetHealthWatcher.MeasureHealth();
        }
        public void StampLastActiveTime() {
            //---------------------------------------------
            // [ ] Update
            //---------------------------------------------
            _lastActiveTime = DateTime.Now;
        }

        //#################################################
        //  InternetHealthWatcher
        //#################################################
        private class InternetHealthWatcher : IUpdateOperation {
            /// <summary>
            /// Back-reference to the owner, used for IpAddress in thread names and log lines and to
            /// reach GetClientUpdateOperation.
            /// </summary>
            private ClientInfo _clientInfo;
            /// <summary>
            /// Serializes the check-and-start in MeasureHealth so two concurrent callers cannot
            /// both start a measuring thread.
            /// </summary>
            private object _resourceLock = new object();
            private System.Threading.Thread _measureHealthThread;
            /// <summary>
            /// MinValue lets the next MeasureHealth start at once. Success moves it five minutes
            /// ahead, and ResetHealth puts it back to MinValue.
            /// </summary>
            private DateTime _nextAllowedHealthMeasureTime = DateTime.MinValue;
            /// <summary>
            /// MaxValue stands for unknown or unreachable.
            /// </summary>
            private TimeSpan _latency = TimeSpan.MaxValue;
            private bool _hasInternetAccess;

            /// <summary>
            /// Resolved through the owner on each use, so every request and latency test asks the
            /// subclass for its operation again.
            /// </summary>
            IUpdateOperation ClientUpdateOperation {
                get { return _clientInfo.GetClientUpdateOperation(); }
            }
            public TimeSpan Latency {
                get { return _latency; }
            }
            public bool HasInternetAccess {
                get { return _hasInternetAccess; }
            }
            public bool MeasuringHealth {
                get { return _measureHealthThread != null && _measureHealthThread.IsAlive; }
            }

            public InternetHealthWatcher(ClientInfo clientInfo) {
                _clientInfo = clientInfo;
            }
            /// <summary>
            /// Both conditions are checked under the lock: no measuring thread alive, and the
            /// current time past the next allowed time. For example, a measurement that succeeds at
            /// time T sets the next allowed time to T plus five minutes, and every call before then
            /// returns without starting a thread.
            /// </summary>
            public void MeasureHealth() {
                lock (_resourceLock) {
                    if (!MeasuringHealth) {
                        if (_nextAllowedHealthMeasureTime < DateTime.Now) {         //less than to wait for expected duration

                            //---------------------------------------------
                            // [1] Prepare thread for measuring
                            //---------------------------------------------
                            _measureHealthThread = new System.Threading.Thread(MeasureHealthThread);
                            _measureHealthThread.Name = string.Format("MeasureHealth({0})", _clientInfo.IpAddress);
                            // A background thread does not keep the process alive when it exits.
                            _measureHealthThread.IsBackground = true;
                            _measureHealthThread.Start();
                        }
                    }
                }
            }
            /// <summary>
            /// Any exception from either round trip lands in the catch, which resets all health
            /// fields. On success, HasInternetAccess becomes true whatever the latency turns out to
            /// be.
            /// </summary>
            void MeasureHealthThread() {
                try {
                    //---------------------------------------------
                    // [2] Measure internet health
                    //---------------------------------------------
                    Log.Verbose("[ClientInfo][{0}] Measuring internet health...", _clientInfo.IpAddress.ToString());
                    // Calls the subclass's operation directly, not this wrapper's PostRequest. The
                    // test request is not logged as a served POST, and its failures are handled
                    // only by the catch below.
                    _latency = MeasureLatency();
                    Log.Verbose("[ClientInfo][{0}] Done measuring... Latency = {1} ms",
                                _clientInfo.IpAddress.ToString(),
                                (int) _latency.TotalMilliseconds);
                    // Set after the first round trip succeeds and before any re-measure. A failing
                    // re-measure still clears it through ResetHealth.
                    _hasInternetAccess = true;

                    // A first result over one second is measured once more, and the second value
                    // replaces it. For example, 1500 ms then 300 ms leaves Latency at 300 ms,
                    // while 1500 ms then 1400 ms keeps 1400 ms.
                    if (_latency.TotalMilliseconds > 1000) {

                        //---------------------------------------------
                        // [3] Re-measure internet health
                        //---------------------------------------------
                        Log.Verbose("[ClientInfo][{0}] Re-measuring internet health...", _clientInfo.IpAddress.ToString());
                        _latency = MeasureLatency();
                        Log.Verbose("[ClientInfo][{0}] Done re-measuring... Latency = {1} ms",
                                    _clientInfo.IpAddress.ToString(),
                                    (int) _latency.TotalMilliseconds);
                    }

                    //---------------------------------------------
                    // [4] Delay next measuring
                    //---------------------------------------------
                    _nextAllowedHealthMeasureTime = DateTime.Now.AddMinutes(5);
                }
                catch (Exception ex) {
                    //---------------------------------------------
                    // [2] Log for error
                    //---------------------------------------------
                    Log.Verbose("[ClientInfo][{0}] Failed measuring internet health: {1}",
                                     _clientInfo.IpAddress.ToString(), ex);

                    //---------------------------------------------
                    // [3] Reset health status
                    //---------------------------------------------
                    ResetHealth();
                }
            }
            /// <summary>
            /// The latency is the wall-clock time of one full POST round trip with an empty
            /// parameter collection, measured with DateTime.Now. The response text is discarded.
            /// </summary>
            TimeSpan MeasureLatency() {
                //---------------------------------------------
                // [2] Measure latency
                //---------------------------------------------
                DateTime testStartTime = DateTime.Now;
                ClientUpdateOperation.PostRequest(Global.UrlLatencyTest, new System.Collections.Specialized.NameValueCollection());
                return DateTime.Now - testStartTime;
            }
            /// <summary>
            /// Returns all three fields to the unknown state and clears the cooldown, so the next
            /// MeasureHealth call can start a new measurement immediately.
            /// </summary>
            void ResetHealth() {
                //---------------------------------------------
                // [1] Unblock next allowed measuring time
                //---------------------------------------------
                _nextAllowedHealthMeasureTime = DateTime.MinValue;

                //---------------------------------------------
                // [3] Reset latency value
                //---------------------------------------------
                _latency = TimeSpan.MaxValue;

                //---------------------------------------------
                // [4] Reset to no internet access
                //---------------------------------------------
                _hasInternetAccess = false;
            }

            /// <summary>
            /// Logs the caller and parameters, forwards the call to the subclass's operation and
            /// logs the response text. Only a SocketException clears the health status. Every
            /// exception is logged and rethrown with a bare throw, which keeps its original stack
            /// trace.
            /// </summary>
            public string PostRequest(string url, System.Collections.Specialized.NameValueCollection parameters) {
                try {
                    //---------------------------------------------
                    // [ ] Log
                    //---------------------------------------------
                    Log.Verbose("[ClientInfo][{0}] Serving POST request from {1} to '{2}'. Parameters: {3}",
                                     _clientInfo.IpAddress.ToString(),
                                     DispGetCallerIpText(), url,
                                     DispGetCommaSeparatedParameterText(parameters));

                    //---------------------------------------------
                    // [ ] Update
                    //---------------------------------------------
                    string response = ClientUpdateOperation.PostRequest(url, parameters);

                    //---------------------------------------------
                    // [ ] Log
                    //---------------------------------------------
                    Log.Verbose("[ClientInfo][{0}] Return POST result to {1}. Result: {2}",
                                     _clientInfo.IpAddress.ToString(),
                                     DispGetCallerIpText(),
                                     response);

                    return response;
                }
                catch (System.Net.Sockets.SocketException ex) {
                    //---------------------------------------------
                    // [ ] Log for error
                    //---------------------------------------------
                    Log.Verbose("[ClientInfo][{0}] Failed serving POST request from {1}: {2}",
                                     _clientInfo.IpAddress.ToString(), DispGetCallerIpText(), ex);

                    //---------------------------------------------
                    // [2] Reset health status
                    //---------------------------------------------
                    ResetHealth();

                    //---------------------------------------------
                    // [3] Pass the exception along
                    //---------------------------------------------
                    throw;
                }
                catch (Exception ex) {
                    //---------------------------------------------
                    // [ ] Log for error
                    //---------------------------------------------
                    Log.Verbose("[ClientInfo][{0}] Failed serving POST request from {1}: {2}",
                                     _clientInfo.IpAddress.ToString(), DispGetCallerIpText(), ex);

                    //---------------------------------------------
                    // [ ] Pass the exception along
                    //---------------------------------------------
                    throw;
                }
            }
            /// <summary>
            /// Follows the same pattern as the other PostRequest, but the response object itself is
            /// not written to the log.
            /// </summary>
            public UpdateServerResponse PostRequest(string url, string postData) {
                try {
                    //---------------------------------------------
                    // [ ] Log
                    //---------------------------------------------
                    Log.Verbose("[ClientInfo][{0}] Serving POST request from {1} to '{2}'. Post Data: {3}",
                                     _clientInfo.IpAddress.ToString(), DispGetCallerIpText(), url, postData);

                    //---------------------------------------------
                    // [ ] Update
                    //---------------------------------------------
                    UpdateServerResponse response = ClientUpdateOperation.PostRequest(url, postData);

                    //---------------------------------------------
                    // [ ] Log
                    //---------------------------------------------
                    Log.Verbose("[ClientInfo][{0}] Return POST response object to {1}.",
                                     _clientInfo.IpAddress.ToString(), DispGetCallerIpText());

                    return response;
                }
                catch (System.Net.Sockets.SocketException ex) {
                    //---------------------------------------------
                    // [ ] Log for error
                    //---------------------------------------------
                    Log.Verbose("[ClientInfo][{0}] Failed serving POST request from {1}: {2}",
                                     _clientInfo.IpAddress.ToString(), DispGetCallerIpText(), ex);

                    //---------------------------------------------
                    // [2] Reset health status
                    //---------------------------------------------
                    ResetHealth();

                    //---------------------------------------------
                    // [3] Pass the exception along
                    //---------------------------------------------
                    throw;
                }
                catch (Exception ex) {
                    //---------------------------------------------
                    // [ ] Log for error
                    //---------------------------------------------
                    Log.Verbose("[ClientInfo][{0}] Failed serving POST request from {1}: {2}",
                                     _clientInfo.IpAddress.ToString(), DispGetCallerIpText(), ex);

                    //---------------------------------------------
                    // [ ] Pass the exception along
                    //---------------------------------------------
                    throw;
                }
            }
            /// <summary>
            /// The result is logged and returned but not stored in HasInternetAccess. Only a
            /// SocketException changes health state here, through ResetHealth.
            /// </summary>
            public bool CheckInternetConnection() {
                try {
                    //---------------------------------------------
                    // [ ] Log
                    //---------------------------------------------
                    Log.Verbose("[ClientInfo][{0}] Checking internet access...", _clientInfo.IpAddress.ToString());

                    //---------------------------------------------
                    // [ ] Update
                    //---------------------------------------------
                    bool hasInternetAccess = ClientUpdateOperation.CheckInternetConnection();

                    //---------------------------------------------
                    // [ ] Log
                    //---------------------------------------------
                    Log.Verbose("[ClientInfo][{0}] {1}", _clientInfo.IpAddress.ToString(),
                                     hasInternetAccess ? "Has internet access." : "No internet access");

                    return hasInternetAccess;
                }
                catch (System.Net.Sockets.SocketException ex) {
                    //---------------------------------------------
                    // [ ] Log for error
                    //---------------------------------------------
                    Log.Verbose("[ClientInfo][{0}] Failed checking internet access: {1}",
                                     _clientInfo.IpAddress.ToString(), ex);

                    //---------------------------------------------
                    // [2] Reset health status
                    //---------------------------------------------
                    ResetHealth();

                    //---------------------------------------------
                    // [3] Pass the exception along
                    //---------------------------------------------
                    throw;
                }
                catch (Exception ex) {
                    //---------------------------------------------
                    // [ ] Log for error
                    //---------------------------------------------
                    Log.Verbose("[ClientInfo][{0}] Failed checking internet access: {1}",
                                     _clientInfo.IpAddress.ToString(), ex);

                    //---------------------------------------------
                    // [ ] Pass the exception along
                    //---------------------------------------------
                    throw;
                }
            }

            /// <summary>
            /// RemoteUtil gives null when there is no remote caller, which is shown as "local
            /// caller". Otherwise the address is wrapped in single quotes.
            /// </summary>
            private static string DispGetCallerIpText() {
                IPAddress ip = RemoteUtil.GetRemoteCallerIpAddress();
                return ip != null
                           ? string.Format("'{0}'", ip)
                           : "local caller";
            }
            /// <summary>
            /// Joins the pairs as key=value with a comma and space, so keys a and b with values 1
            /// and 2 give "a=1, b=2". An empty collection gives "[NONE]". A key with several values
            /// shows them comma-joined, as the NameValueCollection indexer returns them. A null
            /// collection throws on Count.
            /// </summary>
            private static string DispGetCommaSeparatedParameterText(
                System.Collections.Specialized.NameValueCollection parameters) {
                if (parameters.Count > 0) {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();

                    foreach (string param in parameters.AllKeys) {
                        if (sb.Length > 0) { sb.Append(", "); }
                        sb.Append(param);
                        sb.Append('=');
                        sb.Append(parameters[param]);
                    }

                    return sb.ToString();
                }

                return "[NONE]";
            }
        }
    }
}
