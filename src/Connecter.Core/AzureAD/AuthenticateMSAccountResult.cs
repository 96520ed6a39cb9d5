using Connecter.Authentication;

namespace Connecter.AzureAD
{
    /// <summary>
    /// The outcome of signing in with a Microsoft account: who signed in, the id token and the
    /// access token data used against the services.
    /// </summary>
    public class AuthenticateMSAccountResult
    {
        public string Username { get; private set; }
        public string IdToken { get; private set; }
        public AccessTokenData AccessTokenData { get; private set; }

        public AuthenticateMSAccountResult(string username, string idToken, AccessTokenData accessTokenData)
        {
            Username = username;
            IdToken = idToken;
            AccessTokenData = accessTokenData;
        }
    }
}
