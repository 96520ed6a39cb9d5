/*
 * Workspace backup outcome: None, Successful or Failed; None is the enum's default value.
 */
namespace Connecter
{
    public enum BackupWorkspaceStatus
    {
        None,
        Successful,
        Failed
    }
}
