/*
 * Holds token-based sign-in data. TokenAuthenticationData keeps the identity provider id, the ID
 * token and the access token in both string and byte form. Its AccessTokenData property repackages
 * the two access-token forms into an AccessTokenData object.
 */
using Connecter.Authentication;
using System;

namespace Connecter.Authentication
{
    public class AccessTokenData
    {
        public string Token { get; set; }
        public byte[] SerializedToken { get; set; }

        public AccessTokenData() { }

        public AccessTokenData(string token, byte[] serializedToken)
        {
            Token = token;
            SerializedToken = serializedToken;
        }
        /// <summary>
        /// SerializedToken is left null when only the string form is given.
        /// </summary>
        public AccessTokenData(string token) : this(token, null) { }
    }
}

namespace Connecter
{
    public class TokenAuthenticationData
    {
        public Guid IdentityProviderGuid { get; private set; }
        public string IDToken { get; private set; }
        public string AccessToken { get; private set; }
        public byte[] SerializedAccessToken { get; private set; }

        /// <summary>
        /// Each read builds a new wrapper. The string and the array are passed as references, so
        /// changes to the array show through both objects.
        /// </summary>
        public AccessTokenData AccessTokenData => new AccessTokenData(AccessToken, SerializedAccessToken);

        public TokenAuthenticationData(Guid identityProviderGuid, string idToken, string accessToken, byte[] serializedAccessToken)
        {
            IdentityProviderGuid = identityProviderGuid;
            IDToken = idToken;
            AccessToken = accessToken;
            SerializedAccessToken = serializedAccessToken;
        }
    }
}
