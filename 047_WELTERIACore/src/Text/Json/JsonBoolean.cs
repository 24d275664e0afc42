using System.Text.Json;

namespace WELTERIA.Core.Text.Json
{
    public class JsonBoolean : IJsonValue
    {
        public bool Value { get; }

        public JsonBoolean(bool value)
        {
            Value = value;
        }

        public JsonValueType ValueType => JsonValueType.Boolean;

        public void WriteTo(Utf8JsonWriter writer) => writer.WriteBooleanValue(Value);

        public static implicit operator bool(JsonBoolean value) => value.Value;

        public override string ToString() => this.SerializeToString();
    }
}
