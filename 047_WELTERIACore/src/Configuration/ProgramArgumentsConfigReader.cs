using System;
using System.Collections.Generic;

namespace WELTERIA.Core.Configuration
{
    /// <summary>
    /// Reads program arguments of the form key=value, optionally led by '-', '--' or '/';
    /// other arguments are ignored.
    /// </summary>
    public class ProgramArgumentsConfigReader
    {
        private readonly string[] _args;

        public ProgramArgumentsConfigReader(string[] args)
        {
            _args = args ?? new string[0];
        }

        public IDictionary<string, string> Read()
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string arg in _args)
            {
                int separatorIndex = arg.IndexOf('=');
                if (separatorIndex > 0)
                {
                    values[arg.Substring(0, separatorIndex).TrimStart('-', '/').Trim()] = arg.Substring(separatorIndex + 1);
                }
            }
            return values;
        }
    }
}
