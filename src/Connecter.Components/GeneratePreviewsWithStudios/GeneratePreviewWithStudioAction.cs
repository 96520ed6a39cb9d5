/*
 * Renders preview images of an item's file with a rendering studio and attaches them to the item
 * as custom previews, as an action that reports status and activity. Execution first checks that
 * the studios library root directory is set and exists. It then downloads the studio if needed and
 * checks that both the item file and the studio file exist, have their content on disk and can be
 * opened for reading. The generator writes previews into a temporary directory, and on success
 * they are copied beside the item under free names and registered with the previews manager. The
 * overrides at the end turn each result into an execution status, a status message and a warnings
 * activity entry.
 */
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    /// <summary>
    /// The result type carries either the preview paths plus warnings or a failure status;
    /// implementing IGeneratePreviewsAction lets a snapshot of this action be produced through
    /// GetStateRepresentingAction.
    /// </summary>
    internal class GeneratePreviewWithStudioAction : ActionWithExecutionStatusBase<GenerateItemPreviewsWithStudioResult>
        , IGeneratePreviewsAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly ISettingsManager mSettingsManager;

        private readonly IItemPreviewsManager mItemsManager;
        private readonly IFileContentService mFileContentService;

        private readonly IItemPreviewWithStudioGenerator mPreviewsGenerator;
        private readonly StudioDownloader mStudioDownloader;

        private readonly GeneratePreviewWithStudioActionParams mParams;

        public const string ActionDescription = "Generating previews";

        /// <summary>
        /// Both shortcuts read through mParams on every access, so they always reflect the
        /// parameters given at construction.
        /// </summary>
        private IBaseItem Item { get { return mParams.Item; } }
        private IPreviewRenderingStudio RenderingStudio { get { return mParams.RenderingStudio; } }

        /// <summary>
        /// Two permissions are returned, one for adding custom previews and one for generating
        /// them.
        /// </summary>
        public override IEnumerable<string> Permissions
        {
            get
            {
                return new[]{ ItemPermissions.AddCustomPreviews,
                              ItemPermissions.GenerateCustomPreviews.GeneratePreviews };
            }
        }

        /// <summary>
        /// Assigned only in the constructor, so a snapshot made from this action carries the same
        /// identifier.
        /// </summary>
        public Guid Guid { get; private set; }

        public FilePath ItemFilePath
        {
            get { return Item.FilePath; }
        }

        public string ApplicationInfo
        {
            get { return mPreviewsGenerator.ApplicationName; }
        }

        public override string Description
        {
            get { return ActionDescription; }
        }

        public GeneratePreviewWithStudioActionParams Params
        {
            get { return mParams; }
        }

        /// <summary>
        /// Convenience overload that takes a fresh identifier from GuidGenerator and forwards
        /// everything else unchanged.
        /// </summary>
        public GeneratePreviewWithStudioAction(IFileSystem fileSystem,
                                               ISettingsManager settingsManager,
                                               IItemPreviewsManager itemsManager,
                                               IFileContentService fileContentService,
                                               IItemPreviewWithStudioGenerator previewsGenerator,
                                               StudioDownloader studioDownloader,
                                               GeneratePreviewWithStudioActionParams prms)
            : this(GuidGenerator.NewGuid(), fileSystem, settingsManager,
                   itemsManager, fileContentService, previewsGenerator, studioDownloader, prms)
        { }

        public GeneratePreviewWithStudioAction(Guid guid,
                                               IFileSystem fileSystem,
                                               ISettingsManager settingsManager,
                                               IItemPreviewsManager itemsManager,
                                               IFileContentService fileContentService,
                                               IItemPreviewWithStudioGenerator previewsGenerator,
                                               StudioDownloader studioDownloader,
                                               GeneratePreviewWithStudioActionParams prms)
        {
            Guid = guid;
            mFileSystem = fileSystem;
            mItemsManager = itemsManager;
            mSettingsManager = settingsManager;

            mPreviewsGenerator = previewsGenerator;
            mFileContentService = fileContentService;
            mStudioDownloader = studioDownloader;
            mParams = prms;
        }

        /// <summary>
        /// Always CancellationToken.None, so Task.Run, the content checks and the generator all get
        /// a token that never signals; nothing passed this token can be cancelled through it.
        /// </summary>
        private readonly CancellationToken mCancellation = CancellationToken.None;

        protected override Task<GenerateItemPreviewsWithStudioResult> ExecuteCoreAsync()
        {
            // Task.Run moves the whole run, including the synchronous directory checks, off the
            // caller's thread.
            return Task.Run(async () => {
                GenerateItemPreviewsWithStudioResult result = null;

                // Only a successful directory check leads to any download or rendering. Any status
                // other than the three handled here becomes a Failed result with a fixed message.
                StudiosActionStatus status = ValidateStudiosDirectory();
                switch (status)
                {
                    case StudiosActionStatus.Successful:
                        result = await GeneratePreviewAndAssignPreviewAsync().ConfigureAwait(false);
                        break;
                    case StudiosActionStatus.StudiosDirectoryNotSet:
                        result = GenerateItemPreviewsWithStudioResult.StudiosDirectoryNotSet;
                        break;
                    case StudiosActionStatus.StudiosDirectoryMissingFromFS:
                        result = GenerateItemPreviewsWithStudioResult.StudiosDirectoryMissingFromFS;
                        break;
                    default:
                        result = GenerateItemPreviewsWithStudioResult.Failed("Unsuppoted status");
                        break;
                }

                return result;
            }, mCancellation);
        }

        /// <summary>
        /// ActivityHistory is copied with ToList, so activity added to this action later does not
        /// change the returned snapshot.
        /// </summary>
        public IGeneratePreviewsAction GetStateRepresentingAction()
        {
            return new GeneratePreviewWithStudioActionState(Guid,
                                                            ItemFilePath,
                                                            ApplicationInfo,
                                                            Status,
                                                            StatusMessage,
                                                            StartedAt,
                                                            FinishedAt,
                                                            ActivityMessage,
                                                            ActivityHistory.ToList(),
                                                            CreatedAt);
        }

        /// <summary>
        /// The empty check comes first, so an unset path reports StudiosDirectoryNotSet rather than
        /// being passed to DirectoryExists and reported as missing.
        /// </summary>
        private StudiosActionStatus ValidateStudiosDirectory()
        {
            if (mStudioDownloader.StudiosLibraryRootDirectoryPath.IsNullOrEmpty())
                return StudiosActionStatus.StudiosDirectoryNotSet;

            if (!mFileSystem.DirectoryExists(mStudioDownloader.StudiosLibraryRootDirectoryPath))
                return StudiosActionStatus.StudiosDirectoryMissingFromFS;

            return StudiosActionStatus.Successful;
        }

        /// <summary>
        /// When the studio is already downloaded nothing is timed or recorded. An exception from
        /// the download is not caught here and leaves ExecuteCoreAsync.
        /// </summary>
        private async Task DownloadStudioIfNecessaryAsync()
        {
            if (mParams.RenderingStudio.IsDownloaded)
                return;

            await MeasureAsync("Download studio",
                () => mStudioDownloader.DownloadAsync(RenderingStudio))
                    .ConfigureAwait(false);
        }

        private async Task<GenerateItemPreviewsWithStudioResult> GeneratePreviewAndAssignPreviewAsync()
        {
            var result = default(GenerateItemPreviewsWithStudioResult);

            // The download must come first: the validations below require the studio file to exist
            // with its content on disk, and they would fail otherwise.
            await DownloadStudioIfNecessaryAsync().ConfigureAwait(false);

            result = await MeasureWithResultAsync(GetGeneratePreviewsStepName(),
                () => GeneratePreviewAsync())
                    .ConfigureAwait(false);

            // Previews are registered only after a successful generation. The result is returned
            // as generated either way; the registration step does not change it.
            if (result.IsSuccessful)
            {
                await MeasureAsync("Add custom preview",
                    () => AddCustomPreviewsAsync(result.PreviewPaths))
                        .ConfigureAwait(false);
            }

            return result;
        }

        /// <summary>
        /// Asks the settings manager for a random temporary data directory; GeneratePreviewAsync
        /// calls this once per generation.
        /// </summary>
        private DirectoryPath GetPreviewsDirectoryPath()
        {
            return mSettingsManager.GetRandomTempDataDirectory();
        }

        private async Task<GenerateItemPreviewsWithStudioResult> GeneratePreviewAsync()
        {
            var result = default(GenerateItemPreviewsWithStudioResult);

            var item_and_studio_validation_result = await PerformItemAndStudioValidationsAsync().ConfigureAwait(false);
            if (item_and_studio_validation_result.IsSuccessful)
            {
                DirectoryPath tempPreviewsDirectoryPath = GetPreviewsDirectoryPath();
                // The copies into the item directory must be made before this scope ends, which is
                // why GeneratePreviewsAsync copies them itself and returns paths inside the item's
                // directory rather than the temporary one.
                using (DirectoryUsageScope previewsDirUsageScope = mFileSystem.GetOrCreateDirectoryForTemporaryUse(tempPreviewsDirectoryPath))
                {
                    result = await GeneratePreviewsAsync(tempPreviewsDirectoryPath).ConfigureAwait(false);
                }
            }
            else
            {
                // On a validation failure the generator is never called and no temporary directory
                // is requested.
                result = item_and_studio_validation_result.ToFailedGenerateItemPreviewsWithStudioResult();
            }


            return result;
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure is returned. For the item and then the
        /// studio, each file must exist, have its content available on disk and open for reading.
        /// </summary>
        private async Task<ValidateAssetAndStudioResult> PerformItemAndStudioValidationsAsync()
        {
            if (!mFileSystem.FileExists(mParams.Item.FilePath))
                return ValidateAssetAndStudioResult.FileContentMissingOrNotAccessible();

            // A file that passes the existence check can still fail here, which gives a separate
            // "not available on disk" result.
            bool IsAssetAvailableOnDisk = await mFileContentService.IsContentAvailableOnDiskAsync(mParams.Item.FilePath, mCancellation)
                                                                .ConfigureAwait(false);

            if (!IsAssetAvailableOnDisk)
                return ValidateAssetAndStudioResult.FileContentNotAvailableOnDisk();

            if (!mFileSystem.CanOpenStreamForReadingOnFile(mParams.Item.FilePath))
                return ValidateAssetAndStudioResult.CannotAccessFile();

            if (!mFileSystem.FileExists(mParams.RenderingStudio.StudioFilePath))
                return ValidateAssetAndStudioResult.StudioContentMissingOrNotAccessible();

            bool isStudioAvailableOnDisk = await mFileContentService.IsContentAvailableOnDiskAsync(mParams.RenderingStudio.StudioFilePath, mCancellation)
                                                                    .ConfigureAwait(false);
            if (!isStudioAvailableOnDisk)
                return ValidateAssetAndStudioResult.StudioContentNotAvailableOnDisk();

            if (!mFileSystem.CanOpenStreamForReadingOnFile(mParams.RenderingStudio.StudioFilePath))
                return ValidateAssetAndStudioResult.CannotAccessStudioFile();

            return ValidateAssetAndStudioResult.Successful();
        }

        private async Task<GenerateItemPreviewsWithStudioResult> GeneratePreviewsAsync(DirectoryPath tempPreviewsDirectoryPath)
        {
            // The generator gets the item file, the studio file, the temporary output directory
            // and the caller's settings, and returns the paths it wrote there.
            var result = await mPreviewsGenerator.GenerateAsync(Item.FilePath, RenderingStudio.StudioFilePath, tempPreviewsDirectoryPath, mParams.Settings, mCancellation)
                                                    .ConfigureAwait(false);
            if (result.IsSuccessful)
            {
                // On success the temporary paths are swapped for their copies in the item's
                // directory, and the generator's warnings are carried over unchanged.
                IEnumerable<FilePath> previewPathsInItemDirectory = CopyPreviewsToAssetDirectory(result.PreviewPaths);
                return GenerateItemPreviewsWithStudioResult.Successful(previewPathsInItemDirectory, result.Warnings);
            }

            // Any unsuccessful generator result is converted as is, with no copying.
            return result.ToGenerateItemPreviewsWithStudioResult();
        }

        /// <summary>
        /// A preview written as temp/x.png is targeted at the item directory as x.png, then
        /// replaced by whatever GetNextAvailableFilePath returns for that path before copying. The
        /// list is filled eagerly, so every copy happens during this call, inside the temporary
        /// directory scope, and keeps the generator's order.
        /// </summary>
        private IEnumerable<FilePath> CopyPreviewsToAssetDirectory(IEnumerable<FilePath> previewPathsInTempDirectory)
        {
            var result = new List<FilePath>();
            FilePath previewPathInAssetDirectory;
            foreach (FilePath pathInTempDirectory in previewPathsInTempDirectory)
            {
                previewPathInAssetDirectory = Item.DirectoryPath.GetFilePath(pathInTempDirectory.FileName);
                previewPathInAssetDirectory = mFileSystem.GetNextAvailableFilePath(previewPathInAssetDirectory);
                mFileSystem.CopyFile(pathInTempDirectory, previewPathInAssetDirectory);
                result.Add(previewPathInAssetDirectory);
            }

            return result;
        }

        private async Task AddCustomPreviewsAsync(IEnumerable<FilePath> previewPaths)
        {
            // The copied previews are added with the default hide options.
            await mItemsManager.AddCustomImagePreviewsAsync(Item, previewPaths, HidePreviewsOptions.Default)
                                .ConfigureAwait(false);
        }

        /// <summary>
        /// The generator's application name is placed in the step label, so timing entries show
        /// which application rendered the previews.
        /// </summary>
        private string GetGeneratePreviewsStepName()
        {
            return $"Generate preview with {mPreviewsGenerator.ApplicationName}";
        }

        /// <summary>
        /// A success with any warnings yields "Finished with warnings", and a success without
        /// warnings yields "Finished". A failure yields its error message. Any status not listed
        /// here yields an empty string.
        /// </summary>
        protected override string GetStatusMessage(GenerateItemPreviewsWithStudioResult result)
        {
            switch (result.Status)
            {
                case GenerateItemPreviewsWithStudioStatus.Successful:
                    if (result.Warnings.Any())
                        return $"Finished with warnings";
                    else
                        return $"Finished";
                case GenerateItemPreviewsWithStudioStatus.Failed:
                    return result.Error.Message;
                case GenerateItemPreviewsWithStudioStatus.FileContentNotAvailableOnDisk:
                    return $"The content of the asset is not available on disk";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// A failure whose message is exactly "Cancelled" maps to Cancelled. That string must match
        /// GetCancelledResult. An exception whose message happens to be "Cancelled" would also map
        /// to Cancelled through GetFailedResult.
        /// </summary>
        protected override ActionExecutionStatus GetStatusFromResult(GenerateItemPreviewsWithStudioResult result)
        {
            switch (result.Status)
            {
                case GenerateItemPreviewsWithStudioStatus.Successful:
                    return ActionExecutionStatus.Successful;
                case GenerateItemPreviewsWithStudioStatus.Failed:
                    if (result.Error.Message == "Cancelled")
                        return ActionExecutionStatus.Cancelled;
                    return ActionExecutionStatus.Failed;
                case GenerateItemPreviewsWithStudioStatus.FileContentNotAvailableOnDisk:
                    return ActionExecutionStatus.Failed;
                default:
                    return ActionExecutionStatus.Failed;
            }
        }

        protected override GenerateItemPreviewsWithStudioResult GetCancelledResult()
        {
            return GenerateItemPreviewsWithStudioResult.Failed("Cancelled");
        }

        /// <summary>
        /// Only the exception's message is kept in the result; its type and stack are not.
        /// </summary>
        protected override GenerateItemPreviewsWithStudioResult GetFailedResult(Exception ex)
        {
            return GenerateItemPreviewsWithStudioResult.Failed(ex.Message);
        }

        /// <summary>
        /// Adds an activity entry only when there are warnings. For the warnings "a" and "b" the
        /// builder holds "Finished with warnings: a, b, " and RemoveLastChars(2) drops the final
        /// separator, giving "Finished with warnings: a, b".
        /// </summary>
        protected override void OnExecutionFinished(GenerateItemPreviewsWithStudioResult result)
        {
            if (result.Warnings.Any())
            {
                var sb = new StringBuilder("Finished with warnings: ");
                foreach (var warning in result.Warnings)
                {
                    sb.AppendFormat("{0}, ", warning);
                }
                sb.RemoveLastChars(2);
                AddActivity(sb.ToString());
            }
        }
    }
}
