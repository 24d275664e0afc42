using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using BRIRITOR.Common.OnlineUpdate.UpdateCore;

namespace ClassicOnlineUpdater
{
    static class OnlineUpdater
    {
        /// <summary>
        /// Gets the update catalog of a product version: from the update service on host, or, when
        /// online is set, straight from the update server's catalog URL.
        /// </summary>
        public static UpdateCatalog GetCatalog(string host, string sno, string productCode, string versionMajor, string versionMinor, string versionBuild, string versionRevision, string hotfixNumber, bool online)
        {
            if (!online)
            {
                UpdateService.ServerHost = host;
                return UpdateService.GetCatalog(sno, productCode, versionMajor, versionMinor, versionBuild, versionRevision, hotfixNumber);
            }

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

            using (WebClient client = new WebClient())
            {
                JsonObject result = (JsonObject)JsonConvert.Import(Encoding.UTF8.GetString(client.UploadValues(Global.UrlGetUpdateCatalog, param)));
                if (Util.GetJsonElement<JsonNumber>(result, "result").ToInt32() < 0)
                {
                    throw new Exception(Util.GetNullableJsonElement<string>(result, "message", false) ?? "Update server returns an error.");
                }
                return new UpdateCatalog(Util.GetJsonElement<JsonArray>(result, "catalog"));
            }
        }
    }
}
