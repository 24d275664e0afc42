using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace WELTERIA.Core.Text.Json
{
    public class JsonArray : IJsonValue, IEnumerable<IJsonValue>
    {
        private readonly List<IJsonValue> _items;

        public JsonArray(IEnumerable<IJsonValue> items)
        {
            _items = items.ToList();
        }

        public JsonValueType ValueType => JsonValueType.Array;

        public void WriteTo(Utf8JsonWriter writer)
        {
            writer.WriteStartArray();
            foreach (var item in _items)
            {
                item.WriteValueTo(writer);
            }
            writer.WriteEndArray();
        }

        public IEnumerator<IJsonValue> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => this.SerializeToString();
    }
}
