/*
 * Application service, exported as a shared MEF part, that runs SBSAR map exports. Both
 * ExportMapsAsync overloads build an export action from the injected file system, settings dialog,
 * file content service and notification queue, then await it. Afterwards they store the action's
 * export directory so the next export starts from it. That directory is the only state shared
 * between calls, and it holds its default value until the first export completes.
 */
using Connecter.IO;
using Connecter.Model;
using Connecter.Services;
using sybelio.IO;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Connecter.Components.ModelsVisualizer.Substance
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ISubstanceMaterialsApplicationService))]
    class SubstanceMaterialsApplicaitonService : ISubstanceMaterialsApplicationService
    {
        readonly IFileSystem mFileSystem;
        readonly ISettingsDialog mSettingsDialog;
        readonly IFileContentService mFileContentService;
        readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        /// <summary>
        /// Updated only after an export action completes, so two overlapping exports both start
        /// from the value set before either one finished.
        /// </summary>
        DirectoryPath mLastDestDirectoryPath;

        [ImportingConstructor]
        public SubstanceMaterialsApplicaitonService(IFileSystem fileSystem,
            ISettingsDialog settingsDialog,
            IFileContentService fileContentService,
            IPopupNotificationsQueue popupNotificationsQueue)
        {
            mFileSystem = fileSystem;
            mSettingsDialog = settingsDialog;
            mFileContentService = fileContentService;
            mPopupNotificationsQueue = popupNotificationsQueue;
        }

        #region ISubstanceMaterialsApplicationService implementation
        public bool Supports(FileExtension format)
        {
            return format.IsSBSAR();
        }

        public async Task ExportMapsAsync(FilePath filePath)
        {
            ExportMapsFromSbsarFileAction exportAction = new ExportMapsFromSbsarFileAction(
                mFileSystem,
                mSettingsDialog,
                mFileContentService,
                mPopupNotificationsQueue,
                new ExportMapsFromSbsarFileActionParams(filePath, mLastDestDirectoryPath));

            // Because of ConfigureAwait(false), the field update below may run on a thread-pool
            // thread.
            await exportAction.ExecuteAsync().ConfigureAwait(false);

            // If the action throws, the await rethrows and the remembered directory is left
            // unchanged.
            mLastDestDirectoryPath = exportAction.ExportDirectoryPath;
        }


        /// <summary>
        /// Same flow as the overload above, except that the action also receives the caller's
        /// parameter set along with the file path.
        /// </summary>
        public async Task ExportMapsAsync(FilePath filePath, IParameterSet parameters)
        {
            ExportMapsFromSbsarFileWithParamsAction exportAction = new ExportMapsFromSbsarFileWithParamsAction(
                mFileSystem,
                mSettingsDialog,
                mFileContentService,
                mPopupNotificationsQueue,
                new ExportMapsFromSbsarFileWithParamsActionParams(filePath, parameters, mLastDestDirectoryPath));

            await exportAction.ExecuteAsync().ConfigureAwait(false);

            mLastDestDirectoryPath = exportAction.ExportDirectoryPath;
        }

        #endregion
    }
}
