namespace Connecter
{
    /// <summary>
    /// The Connecter support different types of user authentication. Mainly autoregistration and normal
    /// account creation.
    /// </summary>
    public enum UserAuthenticationMethodType { Password, Token }
}
