namespace WELTERIA.Client
{
    /// <summary>
    /// Answer of the sign-in call: a link the user must open (if any) and the id of this sign-in.
    /// </summary>
    public class SigninResponse
    {
        public string SigninLink { get; set; }

        public string AuthenticationId { get; set; }
    }
}
