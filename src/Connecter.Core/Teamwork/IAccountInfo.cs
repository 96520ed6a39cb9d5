/*
 * Account identity with a numeric ID, a string Guid, a name, an email and an access token.
 */
namespace Connecter.Teamwork
{
    public interface IAccountInfo
    {
        long ID { get; }
        string Guid { get; }
        string Name { get; }
        string Email { get; }
        string AccessToken { get; }
    }
}
