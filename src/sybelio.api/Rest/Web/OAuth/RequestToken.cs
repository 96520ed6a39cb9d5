namespace sybelio.api.Rest.Web.OAuth
{
    /// <summary>
    /// The request token (Contains two strings, Token and TokenSecret)
    /// </summary>
    public class RequestToken : TokenBase
    {
        /// <summary>
        /// Initialize instance of RequestToken with token and tokenSecret.
        /// </summary>
        /// <param name="token">The request token value.</param>
        /// <param name="tokenSecret">The request token secret value.</param>
        public RequestToken(string token, string tokenSecret) : base(token, tokenSecret) { }
    }
}
