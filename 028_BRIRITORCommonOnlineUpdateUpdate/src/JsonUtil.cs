using System;
using Jayrock.Json;
using Jayrock.Json.Conversion;

namespace BRIRITOR.Common.OnlineUpdate.UpdateCore
{
    public static class JsonUtil
    {
        public static T GetJsonElement<T>(JsonObject jsonObj, string key) {
            if (!jsonObj.Contains(key)) {
                throw new ArgumentException(string.Format("Missing '{0}' field in JSON object.", key));
            } else {
                if (!(jsonObj[key] is T)) {
                    throw new ArgumentException(string.Format("Invalid type for '{0}' field in JSON object.", key));
                } else {
                    return (T)jsonObj[key];
                }
            }
        }

        public static bool GetJsonElementBoolean(JsonObject jsonObj, string key)
        {
            if (!jsonObj.Contains(key)) {
                throw new ArgumentException(string.Format("Missing '{0}' field in JSON object.", key));
            } else {
                if (jsonObj[key] == null) {
                    return false;
                }

                try {
                    return ((JsonNumber)jsonObj[key]).ToDecimal() != 0;
                } catch {
                }

                try {
                    string bVal = (string)jsonObj[key];
                    if (bVal.Length <= 0) {
                        return false;
                    }

                    try {
                        return Convert.ToDecimal(bVal) != 0;
                    } catch {
                    }

                    try {
                        bVal = bVal.ToLower();
                        switch (bVal) {
                            case "true":
                            case "+":
                            case "y":
                            case "yes":
                                return true;
                            case "false":
                            case "-":
                            case "n":
                            case "no":
                                return false;
                            default:
                                if (bVal.Length == 1) {
                                    switch (bVal[0]) {
                                    case 't':
                                    case '+':
                                    case 'y':
                                        return true;
                                    case 'f':
                                    case '-':
                                    case 'n':
                                        return false;
                                    }
                                }
                                break;
                        }

                    } catch {
                    }
                } catch {
                }

                try {
                    return (Boolean)jsonObj[key];
                } catch {
                }

                throw new ArgumentException(string.Format("Invalid type for '{0}' field in JSON object.", key));
            }
        }

        public static T GetNullableJsonElement<T>(JsonObject jsonObj, string key, bool keyMustExist) where T: class {
            if (!jsonObj.Contains(key)) {
                if (keyMustExist) {
                    throw new ArgumentException(string.Format("Missing '{0}' field in JSON object.", key));
                }

                return default(T);
            } else {
                if (jsonObj[key] != null && !(jsonObj[key] is T)) {
                    throw new ArgumentException(string.Format("Invalid type for '{0}' field in JSON object.", key));
                } else {
                    return (T)jsonObj[key];
                }
            }
        }

        public static T Import<T>(string jsonText) {
            return (T)JsonConvert.Import(jsonText);
        }
    }
}
