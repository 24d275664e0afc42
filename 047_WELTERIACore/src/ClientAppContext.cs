using System.Collections.Generic;
using WELTERIA.Core.Text.Json;

namespace WELTERIA.Core
{
    /// <summary>
    /// One context (e.g. a company or data set) an application offers to work in.
    /// </summary>
    public class ClientAppContext
    {
        public string ContextId { get; set; }

        public string ContextName { get; set; }

        public List<string> ContextTypes { get; set; } = new List<string>();

        public IJsonValue ContextState { get; set; }
    }
}
