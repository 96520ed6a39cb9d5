/*
 * Context menu command that opens the lightbox from an entry, with a title and behaviour that
 * depend on whether more than one entry is selected.
 */
namespace Connecter.ViewModels.PreviewsPanel.ZipAssetsTab
{
    internal class PreviewSelectionContextMenuCommand : ViewModelCommandBase
    {
        private readonly ZipEntryViewModel mZipEntryViewModel;

        public PreviewSelectionContextMenuCommand(ZipEntryViewModel zipEntryViewModel)
            : base("Preview Selection", true, true)
        {
            mZipEntryViewModel = zipEntryViewModel;
        }

        public override void RefreshProperties()
        {
            // With two or more entries selected the title reads Preview Selection and Execute
            // passes true to TryOpenLightbox; with one entry it reads Preview and passes false.
            Title = mZipEntryViewModel.Parent.SelectedItems.Count > 1 ? "Preview Selection" : "Preview";
        }

        protected override void Execute()
        {
            bool includeNotSelectedItems = mZipEntryViewModel.Parent.SelectedItems.Count > 1;
            mZipEntryViewModel.TryOpenLightbox(includeNotSelectedItems);
        }
    }
}
