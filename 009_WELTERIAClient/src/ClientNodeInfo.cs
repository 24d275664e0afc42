using System.Collections.Generic;
using WELTERIA.Core;

namespace WELTERIA.Client
{
    /// <summary>
    /// What a node registers with the message hub ("ClientNodeRegisterAsync").
    /// </summary>
    public class ClientNodeInfo
    {
        public List<ClientAppInfo> ApplicationList { get; set; }
    }
}
