/*
 * Int-backed options for fetching client sessions, where None is zero and ValidateSessions is one.
 */
namespace Connecter.Components.Integration
{
    internal enum GetClientSessionsOptions : int
    {
        None = 0,
        ValidateSessions
    }
}
