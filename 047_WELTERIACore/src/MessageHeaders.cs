using System;
using System.Collections.Generic;
using WELTERIA.Core.Text.Json;

namespace WELTERIA.Core
{
    /// <summary>
    /// Message headers by case-insensitive name; a missing header reads as null.
    /// </summary>
    public class MessageHeaders : Dictionary<string, IJsonValue>
    {
        public const string MessageTypeKey = "MessageType";
        public const string AppIdKey = "AppId";
        public const string MethodNameKey = "MethodName";
        public const string AppContextKey = "AppContext";
        public const string UserInfoKey = "UserInfo";
        public const string FailReasonKey = "FailReason";
        public const string FailMessageKey = "FailMessage";
        public const string AttachmentsKey = "Attachments";

        public MessageHeaders() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public new IJsonValue this[string key]
        {
            get => TryGetValue(key, out var value) ? value : null;
            set => base[key] = value;
        }

        /// <summary>
        /// The text of a string header; other values give their JSON text.
        /// </summary>
        public string GetString(string key)
        {
            var value = this[key];
            return value is JsonString jsonString ? jsonString.Value : value?.SerializeToString();
        }

        public void SetString(string key, string value) => this[key] = value == null ? null : new JsonString(value);

        public string GetMessageType() => GetString(MessageTypeKey);

        public void SetMessageType(string messageType) => SetString(MessageTypeKey, messageType);

        public string GetAppId() => GetString(AppIdKey);

        public void SetAppId(string appId) => SetString(AppIdKey, appId);

        public string GetMethodName() => GetString(MethodNameKey);

        public void SetMethodName(string methodName) => SetString(MethodNameKey, methodName);

        public JsonObject GetAppContext() => this[AppContextKey] as JsonObject;

        public IJsonValue GetUserInfo() => this[UserInfoKey];

        public string GetFailReason() => GetString(FailReasonKey);

        public string GetFailMessage() => GetString(FailMessageKey);

        public List<AttachmentInfo> GetAttachments() => this[AttachmentsKey].MapTo<List<AttachmentInfo>>() ?? new List<AttachmentInfo>();

        public void SetAttachments(List<AttachmentInfo> attachments) => this[AttachmentsKey] = attachments.ToJsonValue();
    }
}
