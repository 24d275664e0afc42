using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace WELTERIA.Core.Configuration
{
    /// <summary>
    /// Reads a name/value collection such as the appSettings of the program's .config file.
    /// </summary>
    public class NameValueCollectionConfigReader
    {
        private readonly NameValueCollection _collection;

        public NameValueCollectionConfigReader(NameValueCollection collection)
        {
            _collection = collection;
        }

        public IDictionary<string, string> Read()
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string key in _collection.AllKeys)
            {
                values[key] = _collection[key];
            }
            return values;
        }
    }
}
