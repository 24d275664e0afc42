/*
 * Records usage statistics events through one lazily created AppStatisticManager: system start and
 * stop, screen open and close, menu clicks, and dialog show and close. Init must run before the
 * first event that gets recorded, because the manager is built from the values Init stored the
 * first time Instance is read. Every record and flush call does nothing while the sno is null or
 * empty. Screen open and close are paired through a dictionary keyed by the caller's session id,
 * so the close event carries the same generated unique id as the open. UnInit disposes the
 * manager, and a later event creates a new one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AlvoLin;

namespace BRIRITOR.Network.LicenseConnector
{
    public static class StatsCollector
    {
        private const int ACTION_ID_SYSTEM_START_STOP = 1;
        private const int ACTION_ID_SCREEN_DURATION = 2;
        private const int ACTION_ID_MENU_ITEM_CLICKED = 3;
        private const int ACTION_ID_DIALOG_PROMPT = 4;

        /// <summary>
        /// Set on first use by Instance and cleared by UnInit; no lock guards it.
        /// </summary>
        private static AppStatisticManager _instance = null;

        private static String _applicationId;
        private static String _productVersion;
        private static String _productCode;
        private static String _sno;

        /// <summary>
        /// The manager is built once, from the values Init held at that moment, so calling Init
        /// again afterwards does not change an existing manager. The storage folder name is the
        /// application id plus "StatsStore", for example "App1StatsStore".
        /// </summary>
        private static AppStatisticManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    var storagePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    storagePath = System.IO.Path.Combine(storagePath, "Sage");
                    storagePath = System.IO.Path.Combine(storagePath, "ClassicProducts");
                    storagePath = System.IO.Path.Combine(storagePath, _applicationId + "StatsStore");

                    _instance = new AppStatisticManager(storagePath)
                    {
                        ApplicationId = _applicationId,
                        ProductVersion = _productVersion,
                        ProductCode = _productCode,
                        Sno = _sno
                    };
                }

                return _instance;
            }
        }

        /// <summary>
        /// Holds the screen id and the generated id for one open screen until
        /// RecordStatsScreenClose reports it.
        /// </summary>
        private class ScreenStartStopInfo
        {
            private String _uniqueSessionId;
            private String _screenId;

            public String UniqueSessionId
            {
                get
                {
                    return this._uniqueSessionId;
                }
            }

            public String ScreenId
            {
                get
                {
                    return this._screenId;
                }
            }


            public ScreenStartStopInfo(String sessionId, string screenId)
            {
                // Adds a base64 GUID, 24 characters from 16 bytes, after the caller's id, so each
                // open gets a distinct id even when a session id is reused.
                this._uniqueSessionId = String.Format("{0}-{1}", 
                    sessionId, Convert.ToBase64String(Guid.NewGuid().ToByteArray()));

                this._screenId = screenId;
            }
        }

        /// <summary>
        /// Keyed by the caller's raw session id, not by the generated unique id.
        /// </summary>
        private static Dictionary<String, ScreenStartStopInfo> _screenStartStopInfoLut = new Dictionary<string, ScreenStartStopInfo>();

        public static void Init(String applicationId, String productVersion, String productCode, String sno)
        {
            _applicationId = applicationId;
            _productVersion = productVersion;
            _productCode = productCode;
            _sno = sno;
        }

        public static void UnInit()
        {
            if (_instance != null)
            {
                _instance.Dispose();
                _instance = null;
            }
        }

        public static void RecordStatsSystemStartStop(bool isStart)
        {
            RecordStats(ACTION_ID_SYSTEM_START_STOP, null, null, null, isStart ? 1 : 0);
        }

        public static void RecordStatsScreenOpen(String sessionId, String screenId)
        {
            var ssInfo = new ScreenStartStopInfo(sessionId, screenId);
            // Add throws if this session id is still open or is null, before anything is recorded
            // and even when the sno is empty.
            _screenStartStopInfoLut.Add(sessionId, ssInfo);

            RecordStats(ACTION_ID_SCREEN_DURATION, ssInfo.ScreenId, null, ssInfo.UniqueSessionId, 1);
        }

        public static void RecordStatsScreenClose(String sessionId)
        {
            // A close for an unknown session id is ignored. Removing the entry lets the same
            // session id be opened again.
            if (_screenStartStopInfoLut.ContainsKey(sessionId))
            {
                var ssInfo = _screenStartStopInfoLut[sessionId];
                _screenStartStopInfoLut.Remove(sessionId);

                RecordStats(ACTION_ID_SCREEN_DURATION, ssInfo.ScreenId, null, ssInfo.UniqueSessionId, 0);
            }
        }

        public static void RecordStatsMenuItemClicked(String menuId)
        {
            // No startStop is given, so -1 is passed on.
            RecordStats(ACTION_ID_MENU_ITEM_CLICKED, null, menuId, null);
        }

        public static void RecordStatsDialogShown(String screenId)
        {
            RecordStats(ACTION_ID_DIALOG_PROMPT, screenId, null, null, 1);
        }

        public static void RecordStatsDialogCloseResult(String screenId, String dialogResult)
        {
            // The dialog result goes in the menuId slot, with startStop 0 marking the close.
            RecordStats(ACTION_ID_DIALOG_PROMPT, screenId, dialogResult, null, 0);
        }

        public static void FlushStatsToServer()
        {
            // Skipping here also avoids creating the manager when no sno is set.
            if (!String.IsNullOrEmpty(_sno))
            {
                Instance.ForceSubmit();
            }
 
        }

        private static void RecordStats(int actionId, string screenId, string menuId, string sessionId, int? startStop = null)
        {
            if (!String.IsNullOrEmpty(_sno))
            {
                // A missing startStop becomes -1, so menu clicks are told apart from start events
                // (1) and stop events (0).
                Instance.RecordStats(actionId, screenId, menuId, sessionId, startStop.HasValue ? startStop.Value : -1);
            }
        }
    }
}
