namespace WELTERIA.Client
{
    /// <summary>
    /// Sent by the auth hub ("NotifyAuthResultAsync") when a sign-in completes.
    /// </summary>
    public class AuthenticationResult
    {
        public string MachineId { get; set; }

        public string AuthenticationId { get; set; }

        public string AuthSessionId { get; set; }

        public string AuthKey { get; set; }
    }
}
