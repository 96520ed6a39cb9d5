/*
 * Checks before a new version is added: success, missing file or variant content, or content
 * identical to the last version.
 */
namespace Connecter.Model.Items
{
    public enum ValidateForNewVersionResult
    {
        Successful,
        ItemIsMissingInFS,
        VariantContentIsMissingInStorage,
        FileContentSameAsLastVersion,
        VariantContentSameAsLastVersion
    }
}
