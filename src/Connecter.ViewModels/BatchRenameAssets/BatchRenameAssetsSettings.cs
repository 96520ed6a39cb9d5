/*
 * Batch rename user options; a new instance starts with previews shown.
 */
namespace Connecter.ViewModels.BatchRenameAssets
{
    internal class BatchRenameAssetsSettings
    {
        public bool ShowPreviews { get; set; }

        public BatchRenameAssetsSettings()
        {
            ShowPreviews = true;
        }
    }
}
