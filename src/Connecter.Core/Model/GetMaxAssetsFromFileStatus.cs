/*
 * Result codes for GetMaxAssets file reads, with Successful as zero.
 */
namespace Connecter.Model
{
    public enum GetMaxAssetsFromFileStatus
    {
        Successful,
        FileContentNotAvaialbleOnDisk,
        FailedWithUnexpectedError
    }
}
