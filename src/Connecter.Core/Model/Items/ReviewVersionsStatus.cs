/*
 * Result codes for reviewing versions, which tell an unset download directory apart from a missing
 * one.
 */
namespace Connecter.Model.Items
{
    public enum ReviewVersionsStatus
    {
        Successful,
        VersionDownloadsDirectoryNotSet,
        VersionDownloadsDirectoryMissing,
        Failed,
        FailedWithUnexpectedError
    }
}
