/*
 * Result of the latest backup attempt. None, as the first member, is the default value.
 */
namespace Connecter.WorkspaceBackup
{
    public enum LastBackupAttempStatus
    {
        None,
        Successful,
        Failed,
        Cancelled,
    }
}
