/*
 * Kinds of data storage credentials: an access token or AWS credentials.
 */
namespace Connecter.Teamwork
{
    public enum DataStorageCredentialsType
    {
        AccessToken,
        AWSCredentials
    }
}
