/*
 * Extracts the entries selected in a zip preview from the archive being shown, reaching the parent
 * panel through the entry view model it was built with. Execute takes the parent's selection and
 * the current asset's file path and hands both to the archives service.
 */
using Connecter.Model;
using System.Linq;

namespace Connecter.ViewModels.PreviewsPanel.ZipAssetsTab
{
    internal class ExtractToFolderContextMenuCommand : ViewModelCommandBase
    {
        private readonly ZipEntryViewModel mZipEntryViewModel;
        /// <summary>
        /// Read through Parent on each access, so it uses whatever service the parent holds when
        /// the command runs.
        /// </summary>
        private IArchivesApplicationService ArchivesApplicationService
        {
            get { return mZipEntryViewModel.Parent.ArchivesApplicationService; }
        }

        public ExtractToFolderContextMenuCommand(ZipEntryViewModel zipEntryViewModel)
            : base("Extract to Folder", true, true)
        {
            mZipEntryViewModel = zipEntryViewModel;
        }

        protected override void Execute()
        {
            // The names come from the parent's whole selection when the command runs, not only
            // from the entry this command was created for.
            var fileNames = mZipEntryViewModel.Parent.SelectedItemsInternal.Select(vm => vm.EntryFullName)
                                                                           .ToArray();

            // Extracts the selected entries of the current archive; no destination is passed here,
            // and the returned task is not awaited.
            ArchivesApplicationService.ExtractAsync(new ArchiveEntriesList(mZipEntryViewModel.Parent.CurrentAsset.FilePath, fileNames), ExtractArchiveOptions.None);
        }
    }
}
