using WELTERIA.Core.Text.Json;

namespace WELTERIA.Client
{
    /// <summary>
    /// Body of POST {auth}/api/Auth/Signin.
    /// </summary>
    public class SigninRequest
    {
        public JsonObject ClientEnvironmentInfo { get; set; }

        public string AuthKey { get; set; }
    }
}
