/*
 * Result of refreshing a data storage token: success, invalid grant, no permissions, or failure.
 */
namespace Connecter.Teamwork
{
    public enum RefreshDataStorageTokenStatus
    {
        Successful,
        InvalidGrant,
        NoPermissions,
        Failed
    }
}
