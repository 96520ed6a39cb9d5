/*
 * Version control availability: available, not available, or no permissions.
 */
namespace Connecter.Model.Items
{
    public enum VersionControlSystemStatus
    {
        Available,
        NotAvailable,
        NoPermissions
    }
}
