using System;
using System.Collections.Generic;

namespace WELTERIA.Core.Configuration
{
    /// <summary>
    /// Settings by case-insensitive key, merged from several sources; a later source overrides an
    /// earlier one.
    /// </summary>
    public class AppConfig
    {
        private readonly Dictionary<string, string> _values;

        private AppConfig(Dictionary<string, string> values)
        {
            _values = values;
        }

        public static Builder CreateBuilder() => new Builder();

        public bool TryGetValue(string key, out string value) => _values.TryGetValue(key, out value);

        /// <summary>
        /// As TryGetValue, with environment variables such as %ProgramData% expanded.
        /// </summary>
        public bool TryGetExpandedValue(string key, out string value)
        {
            if (_values.TryGetValue(key, out value))
            {
                value = Environment.ExpandEnvironmentVariables(value);
                return true;
            }
            return false;
        }

        public string GetExpandedValueOrDefault(string key, string defaultValue) =>
            TryGetExpandedValue(key, out var value) ? value : defaultValue;

        public class Builder
        {
            private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            public Builder MergeWith(IDictionary<string, string> values)
            {
                foreach (var pair in values)
                {
                    _values[pair.Key] = pair.Value;
                }
                return this;
            }

            public AppConfig Build() => new AppConfig(new Dictionary<string, string>(_values, StringComparer.OrdinalIgnoreCase));
        }
    }
}
