/*
 * Holds a token string and its secret; the internal constructor limits derivation to code that can
 * see internal members.
 */
namespace sybelio.api.Rest.Web.OAuth
{
    public abstract class TokenBase
    {
        internal TokenBase(string token, string tokenSecret)
        {
            Token = token;
            TokenSecret = tokenSecret;
        }

        public string Token { get; private set; }
        public string TokenSecret { get; private set; }
    }
}
