/*
 * Holds exactly one way of signing in, either a password or token data. Type says which one, and
 * the other property stays null. The constructors are private, so ForPassword and ForToken are the
 * only ways to create one, and each sets Type to match the value it stores.
 */
using Connecter.Security;

namespace Connecter
{
    /// <summary>
    /// Helper type to avoid interface duplication
    /// </summary>
    public class UserAuthenticationMethod
    {
        public static UserAuthenticationMethod ForPassword(Password password)
        {
            return new UserAuthenticationMethod(password);
        }

        public static UserAuthenticationMethod ForToken(TokenAuthenticationData token)
        {
            return new UserAuthenticationMethod(token);
        }

        // members
        public UserAuthenticationMethodType Type { get; private set; }
        public Password Password { get; private set; }
        public TokenAuthenticationData TokenData { get; private set; }

        // constructors
        private UserAuthenticationMethod(Password password)
        {
            Password = password;
            Type = UserAuthenticationMethodType.Password;
        }

        /// <summary>
        /// TokenData is set here and Password is left null. Readers should check Type before
        /// reading either property.
        /// </summary>
        private UserAuthenticationMethod(TokenAuthenticationData token)
        {
            TokenData = token;
            Type = UserAuthenticationMethodType.Token;
        }
    }
}
