/*
 * Base class for parsed update-server replies. The constructor parses the text as a JSON object,
 * reads the numeric "result" and the optional "message", and throws ServerErrorException when
 * result is negative. As a result, any constructed subclass has a result of zero or more.
 * Subclasses read their own fields from JsonObj.
 */
using Jayrock.Json;

namespace BRIRITOR.Common.OnlineUpdate.UpdateCore
{
    public  abstract class ServerResultBase
    {
        public ServerResultBase(string serverResultString)
        {
            _jsonObj = JsonUtil.Import<JsonObject>(serverResultString);
            _result = JsonUtil.GetJsonElement<JsonNumber>(_jsonObj, "result").ToInt32();
            _message = JsonUtil.GetNullableJsonElement<string>(_jsonObj, "message", false);
            if (_result < 0)
                throw new ServerErrorException(_result, _message);
        }
        
        public JsonObject JsonObj
        {
            get { return _jsonObj; }
        }
        public string Message
        {
            get { return _message; }
        }
        public int Result
        {
            get { return _result; }
        }
        
        private JsonObject _jsonObj;
        private string _message;
        private int _result;
    }
}
