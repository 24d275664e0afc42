using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Reflection;
using Jayrock.Json;

namespace AlvoLin {
    /// <summary>
    /// Utility class for JSON.
    /// </summary>
    public static class JsonUtil {
        static Dictionary<Type, ITypeValueWriter> _jsonConverterLut;

        /// <summary>
        /// Reads a value from the json object with explicit type.
        /// </summary>
        /// <typeparam name="T">Expected type of the property value to read.</typeparam>
        /// <param name="jsonObj">The source json object.</param>
        /// <param name="propName">Name of the property.</param>
        /// <exception cref="JsonUtilMissingPropertyException">The json object does not have the specified property or its value is null.</exception>
        /// <exception cref="JsonUtilWrongPropertyTypeException">The property value type does not match with the generic type provided.</exception>
        public static T ReadValue<T>(JsonObject jsonObj, string propName) {
            // A property that is present but null counts as missing, so callers never receive a
            // null value from this method.
            if (!jsonObj.Contains(propName) || jsonObj[propName] == null) {
                throw new JsonUtilMissingPropertyException(jsonObj, propName);
            }
            // The "is" test does not convert numbers: a property holding a boxed Int32 fails when
            // read as Int64 or Double, and T must match the stored type exactly.
            if (!(jsonObj[propName] is T)) {
                throw new JsonUtilWrongPropertyTypeException(jsonObj, propName, typeof(T));
            }
            return (T)jsonObj[propName];
        }
        /// <summary>
        /// Reads an object from the json object.
        /// </summary>
        /// <typeparam name="T">Expected type of the property value to read.</typeparam>
        /// <param name="jsonObj">The source json object.</param>
        /// <param name="propName">Name of the property.</param>
        /// <param name="allowEmptyValue">Decides whether or not to allow return a null object for a json property with null value.</param>
        /// <exception cref="JsonUtilMissingPropertyException">The json object does not have the specified property or the property value is null when allowEmptyValue is false.</exception>
        /// <exception cref="JsonUtilWrongPropertyTypeException">The property value type does not match with the generic type provided.</exception>
        public static T ReadObject<T>(JsonObject jsonObj, string propName, bool allowEmptyValue) where T : class {
            // A missing property always throws here; only a present property with a null value can
            // produce null.
            return ReadObject<T>(jsonObj, propName, false, allowEmptyValue);
        }
        /// <summary>
        /// Reads an object from the json object.
        /// </summary>
        /// <typeparam name="T">Expected type of the property value to read.</typeparam>
        /// <param name="jsonObj">The source json object.</param>
        /// <param name="propName">Name of the property.</param>
        /// <param name="allowMissingProp">Decides whether or not to allow return a null object for a json property that does not exist.</param>
        /// <param name="allowEmptyValue">Decides whether or not to allow return a null object for a json property with null value.</param>
        /// <exception cref="JsonUtilMissingPropertyException">The json object does not have the specified property when allowMissingProp is false, or the property value is null when allowEmptyValue is false.</exception>
        /// <exception cref="JsonUtilWrongPropertyTypeException">The property value type does not match with the generic type provided.</exception>
        public static T ReadObject<T>(JsonObject jsonObj, string propName, bool allowMissingProp, bool allowEmptyValue) where T : class {
            // Absence is checked before the null value, so the two flags are independent: a
            // missing property is governed only by allowMissingProp.
            if (!jsonObj.Contains(propName)) {
                if (allowMissingProp) {
                    return null;
                }
                throw new JsonUtilMissingPropertyException(jsonObj, propName);
            }
            if (jsonObj[propName] == null) {
                if (allowEmptyValue) {
                    return null;
                }
                throw new JsonUtilMissingPropertyException(jsonObj, propName);
            }
            // The "as" cast turns a type mismatch into null, which is told apart from a real null
            // value because nulls were already handled above.
            T ret = jsonObj[propName] as T;
            if (ret == null) {
                throw new JsonUtilWrongPropertyTypeException(jsonObj, propName, typeof(T));
            }
            return ret;
        }

        /// <summary>
        /// Converts an object into its JSON string in the form of a JSON-serializable object.
        /// </summary>
        /// <param name="obj">The source object. Can be a primitive type, array, dictionary, or general class.</param>
        /// <returns>JSON converted object</returns>
        public static string ConvertToJsonString(object obj) {
            // DBNull is written as JSON null, the same as a null reference, here and in WriteJson.
            if (obj == null || Convert.IsDBNull(obj)) {
                return "null";
            }
            // Top-level primitives are formatted inline, and every other type goes through
            // WriteJson. Both paths must stay in step: DateTime uses the same Convert helper in
            // both.
            switch (Type.GetTypeCode(obj.GetType())) {
                case TypeCode.Boolean: return ((bool)obj) ? "true" : "false";
                case TypeCode.Char: return JsonString.Enquote(obj.ToString());
                case TypeCode.DateTime: return JsonString.Enquote(DateTimeValueWriter.Convert((DateTime)obj));
                case TypeCode.String: return JsonString.Enquote((string)obj);
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    // The invariant culture keeps the decimal point as '.', so 1.5 becomes "1.5"
                    // even where the current culture writes "1,5".
                    return Convert.ToString(obj, System.Globalization.CultureInfo.InvariantCulture);
                default:
                    StringWriter sw = new StringWriter();
                    using (JsonTextWriter jsonWriter = new JsonTextWriter(sw)) {
                        WriteJson(jsonWriter, obj);
                        return sw.ToString();
                    }
            }
        }

        private static void WriteJson(JsonTextWriter jsonWriter, object obj) {
            if (obj == null || Convert.IsDBNull(obj)) {
                jsonWriter.WriteNull();
                return;
            }

            Type objType = obj.GetType();
            // The lookup runs first and matches the exact runtime type. This lets string and
            // byte[], both IEnumerable, be written as scalars instead of arrays. Derived types do
            // not match an entry.
            if (jsonConverterLut.ContainsKey(objType)) {
                jsonConverterLut[objType].Write(jsonWriter, obj);
                return;
            }
            // The dictionary check must come before the IEnumerable check because IDictionary is
            // also IEnumerable. Keys are turned into member names with ToString, so two keys with
            // the same text produce duplicate members.
            if (obj is IDictionary) {
                jsonWriter.WriteStartObject();
                foreach (DictionaryEntry kvp in ((IDictionary)obj)) {
                    jsonWriter.WriteMember(kvp.Key.ToString());
                    WriteJson(jsonWriter, kvp.Value);
                }
                jsonWriter.WriteEndObject();
                return;
            }
            if (obj is IEnumerable) {
                jsonWriter.WriteStartArray();
                foreach (object elm in ((IEnumerable)obj)) {
                    WriteJson(jsonWriter, elm);
                }
                jsonWriter.WriteEndArray();
                return;
            }
            // Exceptions are cut down to Message, StackTrace and the inner chain instead of every
            // public property.
            if (obj is Exception) {
                WriteExceptionJson(jsonWriter, (Exception)obj);
                return;
            }
            // Remaining system types, or user classes
            jsonWriter.WriteStartObject();
            // Only public instance non-indexer properties are written, in reflection order. Each value
            // recurses through WriteJson, so any getter that throws aborts the whole conversion.
            foreach (PropertyInfo prop in objType.GetProperties(BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public)) {
                if (prop.GetIndexParameters().Length > 0) {
                    continue;
                }
                jsonWriter.WriteMember(prop.Name);
                WriteJson(jsonWriter, prop.GetValue(obj, null));
            }
            jsonWriter.WriteEndObject();
        }
        /// <summary>
        /// The inner exception chain is written recursively, so each level nests one object deeper.
        /// StackTrace is null for an exception that was never thrown.
        /// </summary>
        private static void WriteExceptionJson(JsonTextWriter jsonWriter, Exception ex) {
            jsonWriter.WriteStartObject();
            jsonWriter.WriteMember("Message");
            jsonWriter.WriteString(ex.Message);
            jsonWriter.WriteMember("StackTrace");
            jsonWriter.WriteString(ex.StackTrace);
            jsonWriter.WriteMember("InnerException");
            if (ex.InnerException != null) {
                WriteExceptionJson(jsonWriter, ex.InnerException);
            } else {
                jsonWriter.WriteNull();
            }
            jsonWriter.WriteEndObject();
        }

        private static Dictionary<Type, ITypeValueWriter> jsonConverterLut {
            get {
                // The table is built on first use. Each writer must declare a distinct ValueType,
                // because Dictionary.Add throws on a duplicate key.
                if (_jsonConverterLut == null) {
                    _jsonConverterLut = new Dictionary<Type, ITypeValueWriter>();
                    AddTypeValueWriter(new BooleanValueWriter());
                    AddTypeValueWriter(new CharValueWriter());
                    AddTypeValueWriter(new DateTimeValueWriter());
                    AddTypeValueWriter(new StringValueWriter());
                    AddTypeValueWriter(new ByteValueWriter());
                    AddTypeValueWriter(new DecimalValueWriter());
                    AddTypeValueWriter(new DoubleValueWriter());
                    AddTypeValueWriter(new Int16ValueWriter());
                    AddTypeValueWriter(new Int32ValueWriter());
                    AddTypeValueWriter(new Int64ValueWriter());
                    AddTypeValueWriter(new SByteValueWriter());
                    AddTypeValueWriter(new SingleValueWriter());
                    AddTypeValueWriter(new UInt16ValueWriter());
                    AddTypeValueWriter(new UInt32ValueWriter());
                    AddTypeValueWriter(new UInt64ValueWriter());
                    AddTypeValueWriter(new BytesArrayValueWriter());
                }
                return _jsonConverterLut;
            }
        }
        private static void AddTypeValueWriter(ITypeValueWriter writer) {
            _jsonConverterLut.Add(writer.ValueType, writer);
        }

        /// <summary>
        /// The writers used by WriteJson, keyed by ValueType. ValueType must be the exact runtime
        /// type that Write casts obj to, or the unboxing cast throws.
        /// </summary>
        interface ITypeValueWriter {
            Type ValueType { get; }
            void Write(JsonTextWriter writer, object obj);
        }
        class BooleanValueWriter : ITypeValueWriter {
            public Type ValueType { get { return typeof(Boolean); } }
            public void Write(JsonTextWriter writer, object obj) {
                writer.WriteBoolean((bool)obj);
            }
        }
        class CharValueWriter : ITypeValueWriter {
            public Type ValueType { get { return typeof(Char); } }
            public void Write(JsonTextWriter writer, object obj) {
                writer.WriteString(obj.ToString());
            }
        }
        class DateTimeValueWriter : ITypeValueWriter {
            public Type ValueType { get { return typeof(DateTime); } }
            public void Write(JsonTextWriter writer, object obj) {
                writer.WriteString(DateTimeValueWriter.Convert((DateTime)obj));
            }
            /// <summary>
            /// Fields are zero-padded to 4, 2 and 3 digits, with a space between date and time,
            /// giving the pattern yyyy-MM-dd HH:mm:ss.fff. For example, hour 9, minute 5 and
            /// millisecond 7 give "09:05:...007". No offset or DateTimeKind is written, so UTC and
            /// local values look the same.
            /// </summary>
            public static string Convert(DateTime dt) {
                return String.Format("{0:d4}-{1:d2}-{2:d2} {3:d2}:{4:d2}:{5:d2}.{6:d3}",
                    dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
            }
        }
        class StringValueWriter : ITypeValueWriter {
            public Type ValueType { get { return typeof(String); } }
            public void Write(JsonTextWriter writer, object obj) {
                writer.WriteString((string)obj);
            }
        }
        class ByteValueWriter : ITypeValueWriter {
            public Type ValueType { get { return typeof(byte); } }
            public void Write(JsonTextWriter writer, object obj) {
                writer.WriteNumber((byte)obj);
            }
        }
        class DecimalValueWriter : ITypeValueWriter {
            public Type ValueType { get { return typeof(decimal); } }
            public void Write(JsonTextWriter writer, object obj) {
                writer.WriteNumber((decimal)obj);
            }
        }
        class DoubleValueWriter : ITypeValueWriter {
            public Type ValueType { get { return typeof(double); } }
            public void Write(JsonTextWriter writer, object obj) {
                writer.WriteNumber((double)obj);
            }
        }
        class Int16ValueWriter : ITypeValueWriter {
            public Type ValueType { get { return typeof(Int16); } }
            public void Write(JsonTextWriter writer, object obj) {
                writer.WriteNumber((Int16)obj);
            }
        }
        class Int32ValueWriter : ITypeValueWriter {
            public Type ValueType { get { return typeof(Int32); } }
            public void Write(JsonTextWriter writer, object obj) {
                writer.WriteNumber((Int32)obj);
            }
        }
        class Int64ValueWriter : ITypeValueWriter {
            public Type ValueType { get { return typeof(Int64); } }
            public void Write(JsonTextWriter writer, object obj) {
                writer.WriteNumber((Int64)obj);
            }
        }
        class SByteValueWriter : ITypeValueWriter {
            public Type ValueType { get { return typeof(SByte); } }
            public void Write(JsonTextWriter writer, object obj) {
                writer.WriteNumber((sbyte)obj);
            }
        }
        class SingleValueWriter : ITypeValueWriter {
            public Type ValueType { get { return typeof(Single); } }
            public void Write(JsonTextWriter writer, object obj) {
                writer.WriteNumber((Single)obj);
            }
        }
        class UInt16ValueWriter : ITypeValueWriter {
            public Type ValueType { get { return typeof(UInt16); } }
            public void Write(JsonTextWriter writer, object obj) {
                writer.WriteNumber((UInt16)obj);
            }
        }
        class UInt32ValueWriter : ITypeValueWriter {
            public Type ValueType { get { return typeof(UInt32); } }
            public void Write(JsonTextWriter writer, object obj) {
                writer.WriteNumber((UInt32)obj);
            }
        }
        class UInt64ValueWriter : ITypeValueWriter {
            public Type ValueType { get { return typeof(UInt64); } }
            public void Write(JsonTextWriter writer, object obj) {
                // The value is widened to decimal so values above Int64.MaxValue, up to
                // 18446744073709551615, keep their exact digits.
                writer.WriteNumber((decimal)(UInt64)obj);
            }
        }
        class BytesArrayValueWriter : ITypeValueWriter {
            public Type ValueType { get { return typeof(byte[]); } }
            public void Write(JsonTextWriter writer, object obj) {
                // A byte array becomes one Base64 string, not a number array. For example, 3 bytes
                // become 4 characters, and an empty array becomes "".
                writer.WriteString(Convert.ToBase64String((byte[])obj));
            }
        }
    }

    /// <summary>
    /// Represents an exception form JsonUtil.
    /// </summary>
    [Serializable]
    public class JsonUtilException : Exception {
        string _jsonString;
        /// <summary>
        /// Gets the json string representation of the source object that caused this exception.
        /// </summary>
        public string JsonString { get { return _jsonString; } }
        /// <summary>
        /// Initializes a new instance of the JsonUtilException class.
        /// </summary>
        /// <param name="jsonObj">The source json object.</param>
        /// <param name="message">Error message.</param>
        public JsonUtilException(JsonObject jsonObj, string message) : base(message) {
            // The JSON text is captured when the exception is created, so later changes to jsonObj
            // do not affect JsonString.
            _jsonString = jsonObj.ToString();
        }
        protected JsonUtilException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {
            // The key read here must match the key written in GetObjectData, or deserialization
            // fails to restore JsonString.
            _jsonString = info.GetString("_jsonString");
        }
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
            base.GetObjectData(info, context);
            info.AddValue("_jsonString", _jsonString);
        }
    }
}
