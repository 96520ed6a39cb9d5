/*
 * The possible workspace states, including unknown and missing.
 */
namespace Connecter.ViewModels
{
    public enum WorkspaceState
    {
        Unknown,
        Active,
        Inactive,
        Missing
    }
}
