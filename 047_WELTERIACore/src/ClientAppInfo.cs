using System.Collections.Generic;
using WELTERIA.Core.Text.Json;

namespace WELTERIA.Core
{
    /// <summary>
    /// An application a client node hosts, as registered with the hub.
    /// </summary>
    public class ClientAppInfo
    {
        public string AppId { get; set; }

        public string AppName { get; set; }

        public List<string> AppTypes { get; set; } = new List<string>();

        public IJsonValue AppState { get; set; }
    }
}
