/*
 * Converts data in both directions between the VFP-facing model and other .NET values. MapToJson
 * walks VfpObject keys and VfpList items recursively into JsonObject and JsonArray, and hands any
 * other value to the ToJsonValue extension. MapFrom reduces arbitrary values to null, bool,
 * string, decimal, VfpObject or VfpList, turning dictionaries, enumerables, JSON containers and
 * plain objects into new VfpObject or VfpList instances. The container builders push each child
 * through SetData or AddData, and VfpList.AddData calls MapFrom again, so nested data is converted
 * level by level.
 */
using WELTERIA.Core.Text.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace WELTERIA.Client.VFP
{
    public static partial class VfpDataMapper
    {
        /// <summary>
        /// Maps the <paramref name="vfpData"/> object into a <see cref="IJsonValue"/> instance using the rules
        /// for the JSON mapping of VFP data.
        /// <br/><br/>
        /// Throws an ArgumentException if <paramref name="vfpData"/> contains or references other non-supported value.
        /// </summary>
        public static IJsonValue MapToJson(object vfpData)
        {
            if (vfpData == null)
            {
                return null;
            }
            // Containers are checked before the fallback, so they become JSON containers with each
            // child mapped recursively.
            if (vfpData is VfpObject vfpObject)
            {
                return new JsonObject(JsonEnumerate(vfpObject));
            }
            if (vfpData is VfpList vfpList)
            {
                return new JsonArray(JsonEnumerate(vfpList));
            }
            return vfpData.ToJsonValue();
        }

        /// <summary>
        /// Built with yield, so children are mapped only as the consumer enumerates the pairs, and
        /// a failure in a child surfaces at that point.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, IJsonValue>> JsonEnumerate(VfpObject vfpObject)
        {
            foreach (var key in vfpObject.Keys)
            {
                yield return new KeyValuePair<string, IJsonValue>(key, MapToJson(vfpObject.GetData(key)));
            }
        }

        /// <summary>
        /// Items are read by index from 0 to Count - 1, so the JSON array keeps the list order.
        /// </summary>
        private static IEnumerable<IJsonValue> JsonEnumerate(VfpList vfpList)
        {
            for (int i = 0; i < vfpList.Count; i++)
            {
                yield return MapToJson(vfpList.GetData(i));
            }
        }
    }

    public static partial class VfpDataMapper
    {
        /// <summary>
        /// Maps arbitrary given <paramref name="obj"/> into a value that can be handled by VFP.
        /// <br/><br/>
        /// Throws an <see cref="ArgumentException"/> if <paramref name="obj"/> contains or references other non-supported value.
        /// </summary>
        public static object MapFrom(object obj)
        {
            if (obj == null)
            {
                return null;
            }
            // GetTypeCode reports an enum by its underlying integer type, so enum values take the
            // numeric branch and become their numeric value as a decimal.
            var objTypeCode = Type.GetTypeCode(obj.GetType());
            switch (objTypeCode)
            {
                // DBNull is treated like null.
                case TypeCode.DBNull:
                    return null;
                case TypeCode.Boolean:
                case TypeCode.String:
                case TypeCode.Decimal:
                    return obj;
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
                    // Every integral and floating type is widened to decimal. Convert.ToDecimal
                    // throws OverflowException for NaN, for infinities, and for float or double
                    // values outside the decimal range, such as 1e30.
                    return Convert.ToDecimal(obj);
                case TypeCode.Char:
                    // A char becomes a one-character string, so 'A' gives "A".
                    return obj.ToString();
                case TypeCode.DateTime:
                    // Dates become invariant text with a 24-hour clock and milliseconds; the
                    // DateTime Kind is not carried over.
                    return ((DateTime)obj).ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                case TypeCode.Object:
                    // Existing VFP containers are returned as the same instance, not copied.
                    if (obj is VfpObject || obj is VfpList)
                    {
                        return obj;
                    }
                    // JSON values are handled first, so a JSON container is converted by its own
                    // rules even if it also implements a collection interface.
                    if (obj is IJsonValue jsonValue)
                    {
                        switch (jsonValue.ValueType)
                        {
                            case JsonValueType.Object:
                                return MapFromJsonObject((JsonObject)jsonValue);
                            case JsonValueType.Array:
                                return MapFromJsonArray((JsonArray)jsonValue);
                            case JsonValueType.String:
                                return (string)(JsonString)jsonValue;
                            case JsonValueType.Number:
                                return (decimal)(JsonNumber)jsonValue;
                            case JsonValueType.Boolean:
                                return (bool)(JsonBoolean)jsonValue;
                            default:
                                // Any value type not listed above throws an ArgumentException that
                                // names it.
                                throw new ArgumentException($"Unknown {nameof(JsonValueType)}: {jsonValue.ValueType}", nameof(obj));
                        }
                    }
                    // IDictionary is tested before IEnumerable because a dictionary is also
                    // enumerable and must become an object keyed by name, not a list of entries.
                    if (obj is IDictionary dictionary)
                    {
                        return MapFromDictionary(dictionary);
                    }
                    // Strings never reach this check, because they take the String type code
                    // above.
                    if (obj is IEnumerable enumerable)
                    {
                        return MapFromEnumerable(enumerable);
                    }
                    return MapFromObject(obj);
                default:
                    throw new ArgumentException($"Unsupported type {nameof(TypeCode)}: {objTypeCode}", nameof(obj));
            }
        }

        /// <summary>
        /// Builds a VfpObject with one entry per non-indexer public instance property, named after
        /// the property, and stores each value through SetData.
        /// </summary>
        private static VfpObject MapFromObject(object obj)
        {
            // Indexer properties are left out, since GetValue passes no index arguments.
            var properties = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty);
            var vfpObject = new VfpObject();
            foreach (var p in properties)
            {
                if (p.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                vfpObject.SetData(p.Name, p.GetValue(obj));
            }
            return vfpObject;
        }

        /// <summary>
        /// Each key is stored under its ToString text and its value goes through SetData, so a
        /// dictionary {1: x} gives a VfpObject with the key "1".
        /// </summary>
        private static VfpObject MapFromDictionary(IDictionary dictionary)
        {
            var vfpObject = new VfpObject();
            foreach (var key in dictionary.Keys)
            {
                vfpObject.SetData(key.ToString(), dictionary[key]);
            }
            return vfpObject;
        }

        /// <summary>
        /// Each element is appended through AddData, which runs MapFrom on it, so nested
        /// collections become nested VfpList or VfpObject values in the same order.
        /// </summary>
        private static VfpList MapFromEnumerable(IEnumerable elements)
        {
            var vfpList = new VfpList();
            foreach (var e in elements)
            {
                vfpList.AddData(e);
            }
            return vfpList;
        }

        private static VfpObject MapFromJsonObject(JsonObject jsonObject)
        {
            var vfpObject = new VfpObject();
            foreach (var kvp in jsonObject)
            {
                vfpObject.SetData(kvp.Key, kvp.Value);
            }
            return vfpObject;
        }

        /// <summary>
        /// Each element is appended through AddData, so MapFrom maps it through its IJsonValue
        /// branch.
        /// </summary>
        private static VfpList MapFromJsonArray(JsonArray jsonArray)
        {
            var vfpList = new VfpList();
            foreach (var jsonValue in jsonArray)
            {
                vfpList.AddData(jsonValue);
            }
            return vfpList;
        }
    }
}
