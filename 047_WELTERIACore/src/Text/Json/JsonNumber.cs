using System.Text.Json;

namespace WELTERIA.Core.Text.Json
{
    public class JsonNumber : IJsonValue
    {
        public decimal Value { get; }

        public JsonNumber(decimal value)
        {
            Value = value;
        }

        public JsonValueType ValueType => JsonValueType.Number;

        public void WriteTo(Utf8JsonWriter writer) => writer.WriteNumberValue(Value);

        public static implicit operator decimal(JsonNumber value) => value.Value;

        public override string ToString() => this.SerializeToString();
    }
}
