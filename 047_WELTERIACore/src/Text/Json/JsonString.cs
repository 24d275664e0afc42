using System.Text.Json;

namespace WELTERIA.Core.Text.Json
{
    public class JsonString : IJsonValue
    {
        public string Value { get; }

        public JsonString(string value)
        {
            Value = value;
        }

        public JsonValueType ValueType => JsonValueType.String;

        public void WriteTo(Utf8JsonWriter writer) => writer.WriteStringValue(Value);

        public static implicit operator string(JsonString value) => value?.Value;

        public override string ToString() => this.SerializeToString();
    }
}
