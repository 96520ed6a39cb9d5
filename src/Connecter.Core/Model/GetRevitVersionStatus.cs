/*
 * Result codes for the version lookup, with Successful as the zero value.
 */
namespace Connecter.Model
{
    public enum GetRevitVersionStatus
    {
        Successful,
        VersionNotAvailable,
        FileContentNotAvailableOnDisk
    }
}
