/*
 * Signals a server reply that is null, empty, not a JSON object or missing its result field; the
 * protected constructor supports serialization.
 */
using System;
using System.Runtime.Serialization;

namespace BRIRITOR.Network.LicenseConnector
{
    [Serializable]
    public class ServerResultException : System.Exception
    {
        public ServerResultException(string message) : base(message)
        {
        }
        protected ServerResultException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
