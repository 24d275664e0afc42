/*
 * Adapts message headers for VFP, converting header values to VFP data on read and VFP data to
 * JSON on write.
 */
using WELTERIA.Core;
using WELTERIA.Core.Text.Json;
using System;
using System.Linq;

namespace WELTERIA.Client.VFP
{
    /// <summary>
    /// This class is just an adapter for VFP, using it in the managed code!
    /// </summary>
    internal class VfpMessageHeader : IVfpMessageHeaders
    {
        private readonly MessageHeaders _headers;

        public string[] Keys => _headers.Keys.ToArray();

        public string AppId => _headers.GetAppId();

        /// <summary>
        /// Gives null when the app context holds no ContextId string.
        /// </summary>
        public string AppContextId => _headers.GetAppContext().TryGetString("ContextId", out var contextId) ? contextId : null;

        /// <summary>
        /// Mapped through MapFrom on every read rather than cached.
        /// </summary>
        public object AppContext => VfpDataMapper.MapFrom(_headers.GetAppContext());

        public object UserInfo => VfpDataMapper.MapFrom(_headers.GetUserInfo());

        public VfpMessageHeader(MessageHeaders headers) { _headers = headers; }

        public object GetObject(string key) => VfpDataMapper.MapFrom(_headers[key]);

        /// <summary>
        /// MapToJson turns VfpObject and VfpList into JSON containers; null input gives a null
        /// value for the key.
        /// </summary>
        public void SetObject(string key, object vfpData) => _headers[key] = VfpDataMapper.MapToJson(vfpData);

        public string Get(string key) => _headers.GetString(key);

        public void Set(string key, string value) => _headers.SetString(key, value);
    }
}
