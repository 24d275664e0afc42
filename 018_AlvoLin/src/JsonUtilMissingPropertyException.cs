/*
 * Signals that a JSON object lacks a named property, passing the object and name to the shared
 * property-exception base.
 */
using System;
using System.Runtime.Serialization;
using Jayrock.Json;

namespace AlvoLin
{
    [Serializable]
    public class JsonUtilMissingPropertyException : JsonUtilPropertyException
    {
        /// <summary>
        /// The message embeds the object's string form, so a large object yields a long message.
        /// </summary>
        public JsonUtilMissingPropertyException(JsonObject jsonObj, string propName)
            : base(jsonObj, propName, string.Format("Missing property '{0}'. JSON object: {1}", propName, jsonObj))
        {
        }

        protected JsonUtilMissingPropertyException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
