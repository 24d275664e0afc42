/*
 * Reads the update service settings once, in the static constructor, from the application's
 * appSettings. Each missing or empty value falls back to a built-in default, and all values are
 * exposed as read-only static properties.
 */
using System;
using System.IO;

using BRIRITOR.Common.OnlineUpdate.UpdateCore;

namespace BRIRITOR.Common.OnlineUpdate.UpdateService {
    public static class Global {
        static string _urlGetUpdateCatalog;
        static string _urlGetUpdatePackage;
        static string _urlLatencyTest;
        static string _updatePackageStore;

        public static string UrlGetUpdateCatalog {
            get { return _urlGetUpdateCatalog; }
        }
        public static string UrlGetUpdatePackage {
            get { return _urlGetUpdatePackage; }
        }
        public static string UrlLatencyTest {
            get { return _urlLatencyTest; }
        }
        public static string UpdatePackageStore {
            get { return _updatePackageStore; }
        }

        static Global() {
            //---------------------------------------------
            // [ ] Log
            //---------------------------------------------
            Log.Verbose("[Global] Initializing");

            //---------------------------------------------
            // [ ] Read config
            //---------------------------------------------
            if (string.IsNullOrEmpty(_urlGetUpdateCatalog = System.Configuration.ConfigurationManager.AppSettings["UrlGetUpdateCatalog"])) {
                // Reached when the setting is missing or empty. The assignment inside the
                // condition stores the setting first, so a non-empty configured value is kept.
                _urlGetUpdateCatalog = "https://update.vendor.example/updateapi/get_update_catalog.php";
            }
            Log.Verbose("[Global] UrlGetUpdateCatalog = " + _urlGetUpdateCatalog);

            if (string.IsNullOrEmpty(_urlGetUpdatePackage = System.Configuration.ConfigurationManager.AppSettings["UrlGetUpdatePackage"])) {
                _urlGetUpdatePackage = "https://update.vendor.example/updateapi/get_update.php";
            }
            Log.Verbose("[Global] UrlGetUpdatePackage = " + _urlGetUpdatePackage);

            if (string.IsNullOrEmpty(_urlLatencyTest = System.Configuration.ConfigurationManager.AppSettings["UrlLatencyTest"])) {
                _urlLatencyTest = "https://update.vendor.example/updateapi/test_latency.php";
            }
            Log.Verbose("[Global] UrlLatencyTest = " + _urlLatencyTest);

            _updatePackageStore = System.Configuration.ConfigurationManager.AppSettings["UpdatePackageStore"];
            if (string.IsNullOrEmpty(_updatePackageStore)) {
                // The default is a fixed three-level folder path under the machine-wide
                // CommonApplicationData folder.
                _updatePackageStore = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Fabrikam");
                _updatePackageStore = Path.Combine(_updatePackageStore, "OnlineUpdater");
                _updatePackageStore = Path.Combine(_updatePackageStore, "PackageStore");
            }

            // A relative setting such as Updates\Store becomes
            // CommonApplicationData\Updates\Store, while a rooted one is kept as configured.
            if (!Path.IsPathRooted(_updatePackageStore)) {
                _updatePackageStore = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), _updatePackageStore);
            }
            Log.Verbose("[Global] UpdatePackageStore = " + _updatePackageStore);
        }
        /// <summary>
        /// The body is empty, but calling it touches the class, which makes the static constructor
        /// run and log the settings at a point the caller chooses.
        /// </summary>
        public static void Initialize() { }
        public static void Uninitialize() { }
    }
}
