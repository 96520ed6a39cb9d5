/*
 * Extracts each selected archive in turn, either next to the archive or into a subfolder named
 * after it, depending on a flag fixed at construction. The creator also supplies the menu title,
 * so one class serves both menu entries. Items reported missing are skipped. A failure on one
 * archive is logged and does not stop the others.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using sybelio.Diagnostics;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Model.Items.ContextMenuCommands
{
    /// <summary>
    /// Unzip the selected assets with a commond archive format to a folder with same name as the archive in the same folder.
    /// </summary>
    /// <remarks>This command is available in the Extention of Items Context Menu.</remarks>
    internal class UnzipToCurrentFolder : ItemsContextMenuCommandBase
    {
        readonly IArchivesApplicationService mArchivesApplicationService;        
        readonly string mTitle;
        /// <summary>
        /// True sends each archive into its own child folder; false extracts into the folder that
        /// holds the archive.
        /// </summary>
        readonly bool mExtractToSeparateFolder;

        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.ArchiveOperations;

        public UnzipToCurrentFolder(IArchivesApplicationService archivesApplicationService, string title, bool extractToSeparateFolder)
        {
            mArchivesApplicationService = archivesApplicationService;
            mTitle = title;
            mExtractToSeparateFolder = extractToSeparateFolder;
        }        

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            if (ctx.SelectedItems.All(r => mArchivesApplicationService.SupportsFormat(r.Result.Extension)))
            {
                return CommandStatus.Enabled(mTitle);
            }
            return CommandStatus.NotAvailable;
        }        

        /// <summary>
        /// Each archive is awaited before the next starts, so extractions never overlap.
        /// </summary>
        protected override async void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            var filePathsToUnzip = ctx.EnumerateAllNonMissingItems().Select(i => i.FilePath).ToArray();

            foreach (var filePath in filePathsToUnzip)
            {
                await UnzipAssetsAsync(filePath).ConfigureAwait(false);
            }
        }

        async Task UnzipAssetsAsync(FilePath archiveFilePath)
        {
            try
            {
                DirectoryPath extractDir = null;
                if(mExtractToSeparateFolder)
                {
                    // Example: for docs/report.zip the destination is the child directory report
                    // inside docs.
                    extractDir = archiveFilePath.DirectoryPath.GetChildDirectoryPath(archiveFilePath.FileName.NameWithoutExtension);                    
                }
                else
                {
                    extractDir = archiveFilePath.DirectoryPath;
                }

                await mArchivesApplicationService.ExtractAsync(archiveFilePath, extractDir).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Caught per archive, so the loop in OnExecute goes on to the next path.
                Log.Error(ex, "Error while unzipping assets");
            }
        }
    }
}
