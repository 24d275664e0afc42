/*
 * Classifies a request by its message-type header, comparing with "SYS" or "RPC" while ignoring
 * case, and recognises the GetAppContext system call by its method-name header in the same way. A
 * null header value matches nothing, so each check then returns false.
 */
using WELTERIA.Core;
using System;

namespace WELTERIA.Client
{
    public static class MessageRequestExtension
    {
        public static bool IsSystemCall(this MessageRequest request)
        {
            return "SYS".Equals(request.Headers.GetMessageType(), StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsRemoteCall(this MessageRequest request)
        {
            return "RPC".Equals(request.Headers.GetMessageType(), StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsSystemGetAppContext(this MessageRequest request)
        {
            return IsSystemCall(request) && "GetAppContext".Equals(request.Headers.GetMethodName(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
