/*
 * Result of fetching version control: available, not available, or no permissions.
 */
namespace Connecter.Teamwork
{
    public enum GetVersionControlStatus
    {
        Available,
        NotAvailable,
        NoPermissions
    }
}
