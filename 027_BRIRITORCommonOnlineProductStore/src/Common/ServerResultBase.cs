using System;
using Jayrock.Json;
using Jayrock.Json.Conversion;

namespace BRIRITOR.Common.OnlineProductStore.Common
{
    /// <summary>
    /// Parses a store reply in the constructor. The reply must hold a numeric "result"; a negative
    /// result throws with the reply's "message".
    /// </summary>
    public class ServerResultBase
    {
        private JsonObject _jsonObj;
        private int _result;
        private string _message;

        public int Result { get { return _result; } }

        public string Message { get { return _message; } }

        protected JsonObject JsonObj { get { return _jsonObj; } }

        public ServerResultBase(string serverResult)
        {
            if (String.IsNullOrEmpty(serverResult))
                throw new Exception("Received empty response from server.");

            _jsonObj = JsonConvert.Import(serverResult) as JsonObject;
            if (_jsonObj == null)
                throw new Exception("Received invalid response from server.");

            _result = WebUtil.GetJsonElement<JsonNumber>(_jsonObj, "result").ToInt32();
            _message = WebUtil.GetNullableJsonElement<string>(_jsonObj, "message", false);
            if (_result < 0)
                throw new Exception(_message);
        }
    }
}
