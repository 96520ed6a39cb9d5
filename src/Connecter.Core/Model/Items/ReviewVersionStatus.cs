/*
 * Result codes for reviewing one version: success, missing file content, unexpected failure, or
 * Canelled.
 */
namespace Connecter.Model.Items
{
    public enum ReviewVersionStatus
    {
        Successful,
        MissingFileContent,
        FailedWithUnexpectedError,
        Canelled
    }
}
