// Stand-in for the Jayrock JSON library (Jayrock.Json, Jayrock.Json.Conversion), which no registry
// serves: only the members the Security parts call, doing the work through Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using Newtonsoft.Json.Linq;
using NJ = Newtonsoft.Json;

namespace Jayrock.Json
{
    /// <summary>A JSON object: members in insertion order; a missing member reads as null.</summary>
    [Serializable]
    public class JsonObject : OrderedDictionary
    {
        public object this[string name]
        {
            get { return base[(object)name]; }
            set { base[(object)name] = value; }
        }

        public ICollection Names { get { return Keys; } }

        public bool Contains(string name) { return base.Contains(name); }

        /// <summary>Sets the member, or turns an existing member into an array of its values.</summary>
        public void Accumulate(string name, object value)
        {
            if (!Contains(name)) { this[name] = value; return; }
            JsonArray values = this[name] as JsonArray;
            if (values == null) { values = new JsonArray(); values.Add(this[name]); this[name] = values; }
            values.Add(value);
        }

        public override string ToString() { return Conversion.JsonConvert.ExportToString(this); }
    }

    /// <summary>A JSON array.</summary>
    [Serializable]
    public class JsonArray : ArrayList
    {
        public override string ToString() { return Conversion.JsonConvert.ExportToString(this); }
    }

    /// <summary>A JSON number, kept as its text.</summary>
    [Serializable]
    public struct JsonNumber
    {
        private readonly string _value;

        public JsonNumber(string value) { _value = value; }

        public int ToInt32() { return Convert.ToInt32(ToDecimal()); }
        public long ToInt64() { return Convert.ToInt64(ToDecimal()); }
        public decimal ToDecimal() { return decimal.Parse(ToString(), NumberStyles.Float, CultureInfo.InvariantCulture); }
        public override string ToString() { return _value ?? "0"; }
    }

    public static class JsonString
    {
        /// <summary>The string as a quoted JSON string literal.</summary>
        public static string Enquote(string s) { return NJ.JsonConvert.ToString(s ?? ""); }
    }

    /// <summary>Writes JSON text to a TextWriter.</summary>
    public class JsonTextWriter : IDisposable
    {
        private readonly NJ.JsonTextWriter _writer;

        public JsonTextWriter(TextWriter writer) { _writer = new NJ.JsonTextWriter(writer); }

        private void Done() { _writer.Flush(); }
        public void WriteStartObject() { _writer.WriteStartObject(); Done(); }
        public void WriteEndObject() { _writer.WriteEndObject(); Done(); }
        public void WriteStartArray() { _writer.WriteStartArray(); Done(); }
        public void WriteEndArray() { _writer.WriteEndArray(); Done(); }
        public void WriteMember(string name) { _writer.WritePropertyName(name); Done(); }
        public void WriteString(string value) { _writer.WriteValue(value); Done(); }
        public void WriteBoolean(bool value) { _writer.WriteValue(value); Done(); }
        public void WriteNull() { _writer.WriteNull(); Done(); }
        public void WriteNumber(byte value) { _writer.WriteValue(value); Done(); }
        public void WriteNumber(sbyte value) { _writer.WriteValue(value); Done(); }
        public void WriteNumber(short value) { _writer.WriteValue(value); Done(); }
        public void WriteNumber(ushort value) { _writer.WriteValue(value); Done(); }
        public void WriteNumber(int value) { _writer.WriteValue(value); Done(); }
        public void WriteNumber(uint value) { _writer.WriteValue(value); Done(); }
        public void WriteNumber(long value) { _writer.WriteValue(value); Done(); }
        public void WriteNumber(float value) { _writer.WriteValue(value); Done(); }
        public void WriteNumber(double value) { _writer.WriteValue(value); Done(); }
        public void WriteNumber(decimal value) { _writer.WriteValue(value); Done(); }
        public void WriteNumber(JsonNumber value) { _writer.WriteRawValue(value.ToString()); Done(); }

        public void Close() { _writer.Close(); }
        public void Dispose() { Close(); }
    }
}

namespace Jayrock.Json.Conversion
{
    public static class JsonConvert
    {
        /// <summary>Parses JSON text: objects and arrays become JsonObject/JsonArray, strings string,
        /// numbers JsonNumber, booleans bool, null null.</summary>
        public static object Import(string text)
        {
            using (NJ.JsonTextReader reader = new NJ.JsonTextReader(new StringReader(text)))
            {
                reader.DateParseHandling = NJ.DateParseHandling.None;
                reader.FloatParseHandling = NJ.FloatParseHandling.Decimal;
                return FromToken(JToken.ReadFrom(reader));
            }
        }

        private static object FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    JsonObject obj = new JsonObject();
                    foreach (JProperty p in ((JObject)token).Properties())
                        obj[p.Name] = FromToken(p.Value);
                    return obj;
                case JTokenType.Array:
                    JsonArray array = new JsonArray();
                    foreach (JToken item in (JArray)token)
                        array.Add(FromToken(item));
                    return array;
                case JTokenType.Integer:
                case JTokenType.Float:
                    return new JsonNumber(Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture));
                case JTokenType.Boolean:
                    return (bool)token;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return (string)token;
            }
        }

        /// <summary>The value as JSON text.</summary>
        public static string ExportToString(object value)
        {
            return ToToken(value).ToString(NJ.Formatting.None);
        }

        private static JToken ToToken(object value)
        {
            if (value == null || value is DBNull) return JValue.CreateNull();
            if (value is JsonNumber) return new JRaw(value.ToString());
            if (value is string) return new JValue((string)value);
            if (value is IDictionary)
            {
                JObject obj = new JObject();
                foreach (DictionaryEntry entry in (IDictionary)value)
                    obj[entry.Key.ToString()] = ToToken(entry.Value);
                return obj;
            }
            if (value is IEnumerable && !(value is byte[]))
            {
                JArray array = new JArray();
                foreach (object item in (IEnumerable)value)
                    array.Add(ToToken(item));
                return array;
            }
            return JToken.FromObject(value);
        }
    }
}
