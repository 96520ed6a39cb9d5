/*
 * Updates a user-added preview studio in three steps: it packages the studio from the edited
 * details into a temporary folder, installs that package over the existing studio, and then copies
 * the edited fields onto the in-memory studio object. The studio and its edited details arrive
 * together in UpdateStudioActionParams. The file-system, assets and previews services are passed
 * through to PackageStudioAction and StudiosInFileSystemService. ExecuteAsync runs the steps in
 * order, so if packaging or installing throws, the studio object keeps its previous values.
 */
using System.Threading.Tasks;
using Connecter.IO;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    internal class UpdateStudioAction
    {
        // -- Fields --

        private readonly IFileSystem mFileSystem;
        private readonly ISettingsManager mSettingsManager;

        private readonly Model.IMaxAssetsManager mMaxAssetsManager;
        private readonly Model.IPreviewsGenerator mPreviewsGenerator;

        private readonly StudiosInFileSystemService mStudiosInFileSystemService;
        private readonly UpdateStudioActionParams mParams;

        // -- Properties --

        public PreviewRenderingStudio Studio
        {
            get { return mParams.Studio; }
        }

        public PreviewRenderingStudioDetails Details
        {
            get { return mParams.Details; }
        }

        // -- Constructor --

        public UpdateStudioAction(
            IFileSystem fileSystem,
            ISettingsManager settingsManager,
            Model.IMaxAssetsManager maxAssetsManager,
            Model.IPreviewsGenerator previewsGenerator,
            StudiosInFileSystemService studiosInFileSystemService,
            UpdateStudioActionParams prms)
        {
            mFileSystem = fileSystem;
            mSettingsManager = settingsManager;

            mMaxAssetsManager = maxAssetsManager;
            mPreviewsGenerator = previewsGenerator;

            mStudiosInFileSystemService = studiosInFileSystemService;
            mParams = prms;
        }

        // -- Public methods --

        public async Task ExecuteAsync()
        {
            // Only user-added studios can be replaced; for any other studio the call throws before
            // anything is packaged or installed.
            if (!Studio.IsUserAdded)
            {
                throw new System.InvalidOperationException("Cannot update non user added studio");
            }

            await UpdateStudioAsync().ConfigureAwait(false);
            // This runs after the package is installed, so the install call in UpdateStudioAsync
            // still sees the studio's previous StudioFileName.
            UpdateStudioPropertiesFromDetails();
        }

        // -- Private methods --

        private async Task UpdateStudioAsync()
        {
            var tempFolder = mSettingsManager.GetRandomTempDataDirectory();
            // The temporary folder exists only for this using block, so the package must be
            // installed before the scope is disposed.
            using(var tempFolderScope = mFileSystem.GetOrCreateDirectoryForTemporaryUse(tempFolder))
            {
                var result = await PackageStudioAsync(tempFolder).ConfigureAwait(false);

                // The studio's existing Guid and file name are passed, so the installed package is
                // tied to this studio's identity.
                await mStudiosInFileSystemService
                    .AddStudioFromPackageAsync(Studio.Guid, Studio.StudioFileName, result.PackageFilePath, true)
                    .ConfigureAwait(false);
            }
        }

        private async Task<PackageStudioResult> PackageStudioAsync(DirectoryPath destDirectoryPath)
        {
            // Packages the file at Details.StudioFilePath into the temporary folder;
            // skipExternalFiles is false, so external files are included.
            var packageStudioAction = new PackageStudioAction(
                mFileSystem, 
                mMaxAssetsManager, 
                mPreviewsGenerator,
                new PackageStudioActionParams(
                    Details.StudioFilePath,
                    destDirectoryPath,
                    skipExternalFiles: false,
                    details: CreatePackageStudioDetails()));

            return await packageStudioAction.ExecuteAsync().ConfigureAwait(false);
        }

        private PackagePreviewRenderingStudioDetails CreatePackageStudioDetails()
        {
            // Converts the edited details for this studio's Guid; the checks below fill in any
            // path the user left empty.
            var result = Details.ToPackagePreviewRenderingStudioDetails(Studio.Guid);

            // Example: if only the name was edited, PreviewFilePath is empty here, so the package
            // reuses Studio.PreviewFilePath and the preview carries over unchanged.
            if (result.PreviewFilePath.IsNullOrEmpty())
            {
                // Preview was not updated -> keep the existing one
                result.PreviewFilePath = Studio.PreviewFilePath;
            }

            // The studio file uses the same fallback: an empty path means the user did not pick a
            // new file.
            if (result.StudioFilePath.IsNullOrEmpty())
            {
                result.StudioFilePath = Studio.StudioFilePath;
            }

            return result;
        }
        
        private void UpdateStudioPropertiesFromDetails()
        {
            Studio.Name = Details.Name;
            Studio.Author = Details.Author;
            Studio.Renderer = Details.Renderer;
            Studio.Description = Details.Description;

            // An empty detail path never clears the studio's path. A new non-empty path also
            // refreshes the stored file name from that path.
            if (Details.PreviewFilePath.IsNotNullOrEmpty() && Details.PreviewFilePath != Studio.PreviewFilePath)
            {
                // The preview was changed by the user
                Studio.PreviewFilePath = Details.PreviewFilePath;
                Studio.PreviewFileName = Details.PreviewFilePath.FileName;
            }

            if (Details.StudioFilePath.IsNotNullOrEmpty() && Details.StudioFilePath != Studio.StudioFilePath)
            {
                // The studio was changed by the user
                Studio.StudioFilePath = Details.StudioFilePath;
                Studio.StudioFileName = Details.StudioFilePath.FileName;
            }
        }
    }

    /// <summary>
    /// Pairs the studio to update with the details edited for it; both are set once in the
    /// constructor.
    /// </summary>
    class UpdateStudioActionParams
    {
        // -- Properties --

        public PreviewRenderingStudio Studio { get; private set; }
        public PreviewRenderingStudioDetails Details { get; private set; }

        // -- Constructor --

        public UpdateStudioActionParams(PreviewRenderingStudio studio, PreviewRenderingStudioDetails details)
        {
            Studio = studio;
            Details = details;
        }
    }
}
