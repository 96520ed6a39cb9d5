/*
 * Context menu command that extracts the selected entries of the current archive asset, either
 * beside the archive or into a child folder named after it. Execute starts the asynchronous
 * extraction without awaiting it. Failures are caught and logged inside UnzipAssetsAsync, so the
 * menu action returns at once.
 */
using Connecter.IO;
using Connecter.Model;
using sybelio.Diagnostics;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.ViewModels.PreviewsPanel.ZipAssetsTab
{
    internal class ExtractToCurrentFolderContextMenuCommand : ViewModelCommandBase
    {
        private readonly ZipEntryViewModel mZipEntryViewModel;
        /// <summary>
        /// True extracts into a child folder named after the archive; false uses the archive's own
        /// folder.
        /// </summary>
        private readonly bool mExtractToSeparateFolder;
        private IArchivesApplicationService ArchivesApplicationService
        {
            get { return mZipEntryViewModel.Parent.ArchivesApplicationService; }
        }

        public ExtractToCurrentFolderContextMenuCommand(ZipEntryViewModel zipEntryViewModel, String title, Boolean extractToSeparateFolder)
            : base(title, true, true)
        {
            mZipEntryViewModel = zipEntryViewModel;
            mExtractToSeparateFolder = extractToSeparateFolder;
        }

        protected override void Execute()
        {
            UnzipAssetsAsync(mZipEntryViewModel.Parent.CurrentAsset.FilePath);
        }

        private async Task UnzipAssetsAsync(FilePath archiveFilePath)
        {
            try
            {
                DirectoryPath destinationFolder = null;
                if (mExtractToSeparateFolder)
                {
                    // For example, an archive Work\Pack.zip extracts into Work\Pack.
                    destinationFolder = archiveFilePath.DirectoryPath.GetChildDirectoryPath(archiveFilePath.FileName.NameWithoutExtension);
                }
                else
                {
                    destinationFolder = archiveFilePath.DirectoryPath;
                }

                // The selection is read when the command runs, and the full entry names identify
                // what to extract inside the archive.
                var fileNames = mZipEntryViewModel.Parent.SelectedItemsInternal.Select(vm => vm.EntryFullName)
                                                                               .ToArray();

                // ConfigureAwait(false) lets the continuation run off the calling context; after
                // the await only the catch block's logging can follow, and that touches no view
                // state.
                await ArchivesApplicationService.ExtractAsync(new ArchiveEntriesList(archiveFilePath, fileNames), destinationFolder, ExtractArchiveOptions.None)
                                                .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while unzipping assets");
            }
        }
    }
}
