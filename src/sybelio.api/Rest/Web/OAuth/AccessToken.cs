/*
 * Holds an OAuth access token and its secret, stored through TokenBase.
 */
namespace sybelio.api.Rest.Web.OAuth
{
    public class AccessToken : TokenBase
    {
        public AccessToken(string token, string tokenSecret)
            : base(token, tokenSecret)
        {
        }
    }
}
