/*
 * Outcome of reading a UAsset package's metadata: success, a corrupted package, or content missing
 * on disk.
 */
namespace Connecter.Model.Items
{
    public enum ReadUAssetPackageMetadataStatus
    {
        Successful,
        PackageIsCorrupted,
        ContentNotAvailableOnDisk
    }
}
