using System;
using System.Runtime.Serialization;
using Jayrock.Json;

namespace AlvoLin
{
    /// <summary>
    /// A JsonUtil read failed on the property propName.
    /// </summary>
    [Serializable]
    public class JsonUtilPropertyException : JsonUtilException
    {
        public JsonUtilPropertyException(JsonObject jsonObj, string propName, string message)
            : base(jsonObj, message)
        {
        }

        protected JsonUtilPropertyException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class JsonUtilWrongPropertyTypeException : JsonUtilPropertyException
    {
        public JsonUtilWrongPropertyTypeException(JsonObject jsonObj, string propName, Type expectedType)
            : base(jsonObj, propName, string.Format("Property '{0}' is not of type {1}. JSON object: {2}", propName, expectedType, jsonObj))
        {
        }

        protected JsonUtilWrongPropertyTypeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
