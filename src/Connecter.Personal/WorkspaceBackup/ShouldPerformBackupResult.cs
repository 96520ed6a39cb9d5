/*
 * Whether a backup should run. Yes, as the first member, is the default value.
 */
namespace Connecter.WorkspaceBackup
{
    internal enum ShouldPerformBackupResult
    {
        Yes,
        TooEarlyForBackup,
        CancelledByUser,
    }   
}
