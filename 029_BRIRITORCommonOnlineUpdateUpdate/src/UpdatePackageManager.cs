using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;

using BRIRITOR.Common.OnlineUpdate.UpdateCore;

namespace BRIRITOR.Common.OnlineUpdate.UpdateService {
    /// <summary>
    /// The package store of the service: each update package is fetched from UrlGetUpdatePackage
    /// into UpdatePackageStore once, checked against its catalog checksum, and then served to the
    /// clients from there.
    /// </summary>
    static class UpdatePackageManager {
        static Dictionary<string, UpdatePackage> _packageLut = new Dictionary<string, UpdatePackage>();

        public static void Initialize() {
            Directory.CreateDirectory(Global.UpdatePackageStore);
            Log.Verbose("[UpdatePackageManager] Package store: " + Global.UpdatePackageStore);
        }

        public static void Uninitialize() {
            lock (_packageLut) {
                _packageLut.Clear();
            }
        }

        public static UpdatePackage GetUpdatePackage(UpdateCatalog.Entry entry) {
            lock (_packageLut) {
                UpdatePackage package;
                if (!_packageLut.TryGetValue(entry.UpdateId, out package) || package.Entry.Checksum != entry.Checksum) {
                    _packageLut[entry.UpdateId] = package = new UpdatePackage(entry);
                }
                return package;
            }
        }
    }

    /// <summary>
    /// One package of the store, named after its update id.
    /// </summary>
    class UpdatePackage {
        readonly UpdateCatalog.Entry _entry;
        readonly string _filepath;
        bool _verified;

        public UpdateCatalog.Entry Entry {
            get { return _entry; }
        }
        public string Filepath {
            get { return _filepath; }
        }

        public UpdatePackage(UpdateCatalog.Entry entry) {
            _entry = entry;
            _filepath = Path.Combine(Global.UpdatePackageStore, Path.GetFileName(entry.UpdateId) + ".zip");
        }

        /// <summary>
        /// Makes sure the store holds the package with the catalog's checksum, downloading it for
        /// the given serial number when it does not.
        /// </summary>
        public void Fetch(string sno) {
            lock (this) {
                if (_verified || (File.Exists(_filepath) && GetChecksum(_filepath) == _entry.Checksum)) {
                    _verified = true;
                    return;
                }

                Log.Info("[UpdatePackage] Downloading package '{0}' for {1}.", _entry.UpdateId, sno);
                string tempFilepath = _filepath + ".download";
                string postData = "update_id=" + HttpUtility.UrlEncode(_entry.UpdateId) + "&SNO=" + HttpUtility.UrlEncode(sno);
                using (UpdateServerResponse response = new UpdateOperation.Implementation().PostRequest(Global.UrlGetUpdatePackage, postData))
                using (FileStream file = File.Create(tempFilepath)) {
                    byte[] data;
                    while ((data = response.Read(0x10000)).Length > 0) {
                        file.Write(data, 0, data.Length);
                    }
                }

                if (GetChecksum(tempFilepath) != _entry.Checksum) {
                    File.Delete(tempFilepath);
                    throw new InvalidDataException(string.Format("Update package '{0}' does not match its checksum.", _entry.UpdateId));
                }
                File.Delete(_filepath);
                File.Move(tempFilepath, _filepath);
                _verified = true;
                Log.Info("[UpdatePackage] Package '{0}' stored.", _entry.UpdateId);
            }
        }

        static string GetChecksum(string filepath) {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(filepath)) {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(stream)) {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
