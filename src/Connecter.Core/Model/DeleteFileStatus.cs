/*
 * Outcome of a file deletion: success, failure or user cancellation.
 */
namespace Connecter.Model
{
    public enum DeleteFileStatus
    {
        Successful,
        Failed,
        CanceledByUser
    }
}
