/*
 * Raised for an error result from the update server. Its message embeds the result code and, when
 * the server text is non-empty, that text, so (-2, "busy") gives "Update Server returns error
 * (-2): busy".
 */
using System;

namespace BRIRITOR.Common.OnlineUpdate.UpdateCore
{
    public class ServerErrorException : Exception
    {
        public ServerErrorException(int result, string message)
            : base(string.Format(string.IsNullOrEmpty(message) ? "Update Server returns error ({0})" : "Update Server returns error ({0}): {1}", result, message))
        {
        }
    }
}
