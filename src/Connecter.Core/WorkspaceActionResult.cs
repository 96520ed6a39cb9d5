/*
 * Outcome of a workspace action; None comes first and is the default value.
 */
namespace Connecter
{
    public enum WorkspaceActionResult
    {
        None,
        Successful,
        Canceled,
        Failed,
    }
}
