/*
 * Apart from None = 0, every value is a distinct power of two from 1 to 128, so actions combine
 * bitwise; for example, AddNewVersion | RollbackToVersion gives 4 | 32 = 36.
 */
namespace Connecter.Model.Items
{
    public enum VersionControlActionType
    {
        None = 0,
        DownloadVersionForReview = 1,
        DownloadVariantForReview = 2,
        AddNewVersion = 4,
        RemoveFromVersionControl = 8,
        UpdateFileContentToVersion = 16,
        RollbackToVersion = 32,
        AddNewVariant = 64,
        RemoveVariant = 128
    }
}
