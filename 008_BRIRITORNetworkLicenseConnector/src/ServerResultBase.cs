using Jayrock.Json.Conversion;
using Jayrock.Json;
using AlvoLin;

namespace BRIRITOR.Network.LicenseConnector
{
    /// <summary>
    /// Parses and checks a server reply in the constructor; any instance that is created has a
    /// Result of zero or more.
    /// </summary>
    public class ServerResultBase
    {
 
        private int _result;
        private string _message = "";
        private Jayrock.Json.JsonObject _jsonObj;

        public int Result
        {
            get { return _result; }
        }

        public string Messsage
        {
            get { return _message; }
        }

        protected Jayrock.Json.JsonObject JsonObj
        {
            get { return _jsonObj; }
        }

        public ServerResultBase(string serverResult)
        {
            // check basic error conditions
            if (serverResult == null)
                throw new ServerResultException("Received null server result.");

            if (serverResult.Length <= 0)
                throw new ServerResultException("Received empty server result.");

            // the server result is serialized json so deserialize it into a JsonObject
            _jsonObj = JsonConvert.Import(serverResult) as JsonObject;
            // Valid JSON that is not an object, such as an array or a number, ends up null here.
            if (_jsonObj == null)
                throw new ServerResultException("Received invalid response from server.");

            // must include a result field.
            if (!_jsonObj.Contains("result"))
                throw new ServerResultException("Received incomplete response from server." + System.Environment.NewLine + "Missing 'result' field.");

            // error message is optional.
            if (_jsonObj.Contains("message"))
                _message = _jsonObj["message"].ToString();

            // error results must be started with '-' so that they can be verified.
            JsonNumber result = (JsonNumber)_jsonObj["result"];
            // The message is read first so the error exception carries the server's text. Negative
            // codes never yield an instance.
            if ((_result = result.ToInt32()) < 0)
                throw new ServerResultErrorException(_result, _message);

        }
    }
}
