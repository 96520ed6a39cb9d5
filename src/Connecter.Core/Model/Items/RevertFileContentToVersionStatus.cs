/*
 * Five result codes for reverting file content to a version, including ContentIsSameAsVersion.
 */
namespace Connecter.Model.Items
{
    public enum RevertFileContentToVersionStatus
    {
        Successful,
        Cancelled,
        ContentNotFound,
        FailedWithUnexpectedError,
        ContentIsSameAsVersion
    }
}
