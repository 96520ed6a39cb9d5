/*
 * Outcomes of a scheduled backup run: success, skipped, cancelled, or one of three failure kinds.
 */
namespace Connecter.WorkspaceBackup
{
    internal enum ExecuteScheduledBackupActionStatus
    {
        None,
        Successful,
        TooEarlyForBackup,
        Cancelled,
        FailedWithValidationErrors,
        FailedWidthInvalidDirectory,
        FailedWithUnexpectedError,
    }
}
