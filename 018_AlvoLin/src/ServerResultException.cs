/*
 * An exception that carries only a message, with a protected constructor that rebuilds it from
 * serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace AlvoLin
{
    [Serializable]
    public class ServerResultException : Exception
    {
        public ServerResultException(string message) : base(message)
        {
        }

        protected ServerResultException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
