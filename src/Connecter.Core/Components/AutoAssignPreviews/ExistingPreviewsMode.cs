/*
 * Chooses whether auto-assign removes existing previews, keeps them, or skips assets that have
 * any. Values 0–2 are explicit.
 */
namespace Connecter.Components.AutoAssignPreviews
{
    public enum ExistingPreviewsMode
    {
        [System.ComponentModel.Description("Remove existing previews")]
        RemoveExistingPreviews = 0,
        [System.ComponentModel.Description("Keep existing previews")]
        KeepExistingPreviews = 1,
        [System.ComponentModel.Description("Ignore assets with previews")]
        IgnoreItemsWithExistingPreviews = 2
    }
}
