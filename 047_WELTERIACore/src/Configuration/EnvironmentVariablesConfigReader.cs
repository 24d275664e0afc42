using System;
using System.Collections;
using System.Collections.Generic;

namespace WELTERIA.Core.Configuration
{
    /// <summary>
    /// Reads the environment variables of this process.
    /// </summary>
    public class EnvironmentVariablesConfigReader
    {
        public IDictionary<string, string> Read()
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (DictionaryEntry entry in Environment.GetEnvironmentVariables())
            {
                values[(string)entry.Key] = (string)entry.Value;
            }
            return values;
        }
    }
}
