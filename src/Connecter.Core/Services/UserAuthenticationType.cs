/*
 * Authentication methods: none, user credentials, or Azure ID.
 */
namespace Connecter.Services
{
    public enum UserAuthenticationType
    {
        None,
        UserCredentials,
        AzureID
    }
}
