/*
 * Gathers the settings for one update run from "Key=value" command-line arguments. URL defaults
 * come from the application's configuration, and the root path defaults to the entry assembly's
 * folder. The constructor requires Sno, fills in a default host and derives the package and
 * deprecated folders from the final root path. Callers then read the values through read-only
 * properties. They store the fetched catalog in UpdateCatalog, and CanGetUpdateCatalog tells them
 * whether the catalog request has the fields it needs.
 */
using System;
using System.Reflection;
using System.Configuration;
using System.IO;

using BRIRITOR.Common.OnlineUpdate.UpdateCore;

namespace ClassicOnlineUpdater
{
    class UpdaterContext
    {
        /// <summary>
        /// Each setting is a protected field behind a getter, so only this class or a subclass can
        /// change it after construction.
        /// </summary>
        protected string _host;
        public string Host
        { get { return _host; } }
        protected string _sno;
        public string Sno
        { get { return _sno; } }
        protected string _productCode;
        public string ProductCode
        { get { return _productCode; } }
        protected string _versionMajor;
        public string VersionMajor
        { get { return _versionMajor; } }
        protected string _versionMinor;
        public string VersionMinor
        { get { return _versionMinor; } }
        protected string _versionBuild;
        public string VersionBuild
        { get { return _versionBuild; } }
        protected string _versionRevision;
        public string VersionRevision
        { get { return _versionRevision; } }
        protected string _hotfixNumber;
        public string HotfixNumber
        { get { return _hotfixNumber; } }
        protected string _programFilepath;
        public string ProgramFilepath
        { get { return _programFilepath; } }
        protected string _updateRootPath;
        public string UpdateRootPath
        { get { return _updateRootPath; } }
        protected string _updatePackagePath;
        public string UpdatePackagePath
        { get { return _updatePackagePath; } }
        protected string _deprecatedFolderPath;
        public string DeprecatedFolderPath
        { get { return _deprecatedFolderPath; } }
        protected string _urlGetUpdateCatalog;
        public string UrlGetUpdateCatalog
        { get { return _urlGetUpdateCatalog; } }
        protected string _urlGetUpdatePackage;
        public string UrlGetUpdatePackage
        { get { return _urlGetUpdatePackage; } }
        /// <summary>
        /// This is the only writable member; the constructor never sets it, so it stays null until
        /// a caller assigns the catalog.
        /// </summary>
        public UpdateCatalog UpdateCatalog { get; set; }

        /// <summary>
        /// A null args array makes the foreach throw; with an empty array, every setting is left to
        /// its default and the Sno check then throws.
        /// </summary>
        public UpdaterContext(string[] args)
        {
            // This root default is set before parsing, so an "UpdateRootPath=" argument can
            // replace it, and both folder defaults below are built from whichever value wins.
            this._updateRootPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            // A missing configuration key leaves the URL null unless a matching argument supplies
            // it.
            this._urlGetUpdateCatalog = ConfigurationManager.AppSettings["UrlGetUpdateCatalog"];
            this._urlGetUpdatePackage = ConfigurationManager.AppSettings["UrlGetUpdatePackage"];

            foreach (string arg in args)
            {
                if (arg.StartsWith("Host=", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Host, Sno and ProductCode are uppercased; versions, paths and URLs keep
                    // their case.
                    this._host = arg.Substring("Host=".Length).Trim().ToUpper();
                }
                else if (arg.StartsWith("Sno=", StringComparison.CurrentCultureIgnoreCase))
                {
                    this._sno = arg.Substring("Sno=".Length).Trim().ToUpper();
                }
                else if (arg.StartsWith("ProductCode=", StringComparison.CurrentCultureIgnoreCase))
                {
                    this._productCode = arg.Substring("ProductCode=".Length).Trim().ToUpper();
                }
                else if (arg.StartsWith("VersionMajor=", StringComparison.CurrentCultureIgnoreCase))
                {
                    this._versionMajor = arg.Substring("VersionMajor=".Length).Trim();
                }
                else if (arg.StartsWith("VersionMinor=", StringComparison.CurrentCultureIgnoreCase))
                {
                    this._versionMinor = arg.Substring("VersionMinor=".Length).Trim();
                }
                else if (arg.StartsWith("VersionBuild=", StringComparison.CurrentCultureIgnoreCase))
                {
                    this._versionBuild = arg.Substring("VersionBuild=".Length).Trim();
                }
                else if (arg.StartsWith("VersionRevision=", StringComparison.CurrentCultureIgnoreCase))
                {
                    this._versionRevision = arg.Substring("VersionRevision=".Length).Trim();
                }
                else if (arg.StartsWith("HotfixNumber=", StringComparison.CurrentCultureIgnoreCase))
                {
                    this._hotfixNumber = arg.Substring("HotfixNumber=".Length).Trim();
                }
                else if (arg.StartsWith("ProgramFilepath=", StringComparison.CurrentCultureIgnoreCase))
                {
                    this._programFilepath = arg.Substring("ProgramFilepath=".Length).Trim();
                }
                else if (arg.StartsWith("UpdateRootPath=", StringComparison.CurrentCultureIgnoreCase))
                {
                    this._updateRootPath = arg.Substring("UpdateRootPath=".Length).Trim();
                }
                else if (arg.StartsWith("UpdatePackagePath=", StringComparison.CurrentCultureIgnoreCase))
                {
                    this._updatePackagePath = arg.Substring("UpdatePackagePath=".Length).Trim();
                }
                else if (arg.StartsWith("DeprecatedFolderPath=", StringComparison.CurrentCultureIgnoreCase))
                {
                    this._deprecatedFolderPath = arg.Substring("DeprecatedFolderPath=".Length).Trim();
                }
                else if (arg.StartsWith("UrlGetUpdateCatalog=", StringComparison.CurrentCultureIgnoreCase))
                {
                    this._urlGetUpdateCatalog = arg.Substring("UrlGetUpdateCatalog=".Length).Trim();
                }
                else if (arg.StartsWith("UrlGetUpdatePackage=", StringComparison.CurrentCultureIgnoreCase))
                {
                    this._urlGetUpdatePackage = arg.Substring("UrlGetUpdatePackage=".Length).Trim();
                }
            }

            // Sno is the only required argument; "Sno=" with nothing or only spaces after it also
            // ends here, because trimming leaves an empty string.
            if (string.IsNullOrEmpty(this._sno))
            {
                throw new ProcessErrorException(ProcessErrorCode.MissingArgument, $"Missing 'SNO' argument.");
            }
            if (string.IsNullOrEmpty(this._host))
            {
                // An empty or missing Host falls back to the loopback address.
                this._host = "127.0.0.1";
            }
            // These defaults run after the loop, so they use the overridden root if one was given:
            // a root R gives R\_update_packages_ and R\_deprecated_files_.
            if (string.IsNullOrEmpty(this._updatePackagePath))
            {
                this._updatePackagePath = Path.Combine(this._updateRootPath, "_update_packages_");
            }
            if (string.IsNullOrEmpty(this._deprecatedFolderPath))
            {
                this._deprecatedFolderPath = Path.Combine(this._updateRootPath, "_deprecated_files_");
            }
        }

        /// <summary>
        /// Host, HotfixNumber, ProgramFilepath and the package URL are not required here. Sno is
        /// always set once construction succeeds, so the result depends on the product code, the
        /// four version parts and the catalog URL.
        /// </summary>
        public bool CanGetUpdateCatalog
        {
            get
            {
                return (!string.IsNullOrEmpty(_sno) &&
                    !string.IsNullOrEmpty(_productCode) &&
                    !string.IsNullOrEmpty(_versionMajor) &&
                    !string.IsNullOrEmpty(_versionMinor) &&
                    !string.IsNullOrEmpty(_versionBuild) &&
                    !string.IsNullOrEmpty(_versionRevision) &&
                    !string.IsNullOrEmpty(_urlGetUpdateCatalog));
            }
        }
    }
}
