/*
 * Resolves the three update-service URLs. Each is read from appSettings by key and falls back to
 * the matching URLConsts value when the key is absent.
 */
using System.Configuration;

namespace ClassicOnlineUpdater
{
	internal static class Global
	{
		public static string UrlGetUpdateCatalog { get { return ConfigurationManager.AppSettings["UrlGetUpdateCatalog"] ?? URLConsts.GetUpdateCatalog; } }
		public static string UrlCheckUpdateEligible { get { return ConfigurationManager.AppSettings["UrlCheckUpdateEligible"] ?? URLConsts.CheckUpdateEligible; } }
		public static string UrlGetUpdatePackage { get { return ConfigurationManager.AppSettings["UrlGetUpdatePackage"] ?? URLConsts.GetUpdatePackage; } }
	}
}
