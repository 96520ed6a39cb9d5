/*
 * Result codes for rolling back to a version, including CannotRollbackToLastVersion.
 */
namespace Connecter.Model.Items
{
    public enum RollbackToVersionStatus
    {
        Successful,
        Cancelled,
        CannotRollbackToLastVersion,
        FailedWithUnexpectedError,
    }
}
