namespace Connecter.Teamwork
{
    /// <summary>
    /// Body of the service's sign-in answer. A positive error means the sign-in failed; message
    /// then says why.
    /// </summary>
    internal class AccountAuthenticationInfo
    {
        public long id { get; set; }
        public string guid { get; set; }
        public string name { get; set; }
        public string access_token { get; set; }
        public int error { get; set; }
        public string message { get; set; }
    }
}
