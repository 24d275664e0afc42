/*
 * Exception for a failed app method dispatch, keeping the method name and JSON parameter alongside
 * the message.
 */
using WELTERIA.Core.Text.Json;
using System;

namespace WELTERIA.Client.MessageHandlers
{
    public class AppMessageHandlerException : Exception
    {
        public string MethodName { get; }

        public IJsonValue MethodParam { get; }

        public AppMessageHandlerException(string methodName, IJsonValue methodParam, string message) : base(message)
        {
            this.MethodName = methodName;
            this.MethodParam = methodParam;
        }
    }
}
