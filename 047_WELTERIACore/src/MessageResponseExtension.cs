using System;
using WELTERIA.Core.Text.Json;

namespace WELTERIA.Core
{
    /// <summary>
    /// Builds the response to a request.
    /// </summary>
    public static class MessageResponseExtension
    {
        public static MessageResponse ResponseWith(this MessageRequest request, object content) =>
            new MessageResponse { Content = content.ToJsonValue() };

        public static MessageResponse ResponseWith(this MessageRequest request, Exception ex) =>
            request.ResponseWithFailure(ex.GetType().Name, ex.Message, null);

        public static MessageResponse ResponseWithError(this MessageRequest request, string message) =>
            request.ResponseWithFailure("Error", message, null);

        public static MessageResponse ResponseWithFailure(this MessageRequest request, string reason, string message, IJsonValue content)
        {
            var response = new MessageResponse { Content = content };
            response.Headers.SetString(MessageHeaders.FailReasonKey, reason);
            response.Headers.SetString(MessageHeaders.FailMessageKey, message);
            return response;
        }
    }
}
