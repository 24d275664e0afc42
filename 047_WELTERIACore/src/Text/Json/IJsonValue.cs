using System.Text.Json;

namespace WELTERIA.Core.Text.Json
{
    /// <summary>
    /// A JSON value; a JSON null is a null reference.
    /// </summary>
    public interface IJsonValue
    {
        JsonValueType ValueType { get; }

        void WriteTo(Utf8JsonWriter writer);
    }
}
