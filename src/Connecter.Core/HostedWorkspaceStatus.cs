/*
 * Workspace availability or login failure; NotAvailable is first and so is the default value.
 */
namespace Connecter
{
    public enum HostedWorkspaceStatus
    {
        NotAvailable,
        Available,
        Deleted,
        SubscriptionExpired,
        NotAccessible,
        AccountAlreadyInUse,
        InvalidAccountEmailOrPassword,
        MaxAccountsLimitReached
    }
}
