/*
 * Coordinates rendering item previews inside studio files: it keeps a library of studios and
 * templates under one root directory, runs studio and template operations against that library,
 * and turns selections of items and studios into preview generation actions for a background
 * executor. The root path lives in the StudiosInFileSystemService helper. It is filled from the
 * settings provider in Initialize, when the provider reports a change, or on demand by
 * EnsureStudiosDirectoryPathAsync, which may ask the user to pick a folder. Most studio and
 * template operations first call ValidateStudiosDirectoryAsync and only act, and raise their
 * change event, when it returns Successful. Each action pairs an item with a generator that
 * supports its format and a chosen studio that generator supports; actions saved from an earlier
 * session are rebuilt the same way once workspace data finishes loading. Executor events are
 * re-raised from this object, so subscribers only need this manager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.Threading;
using Connecter.Web;
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    /// <summary>
    /// Exported under both interfaces as one shared instance per container, so the application
    /// component lifecycle calls and the manager API act on the same state, including the root path
    /// and the one-time migration flag.
    /// </summary>
    [Export(typeof(IItemPreviewWithStudioGenerationManager))]
    [Export(typeof(IApplicationComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ItemPreviewWithStudioGenerationManager : ApplicationComponentBase, IItemPreviewWithStudioGenerationManager
    {
        /// <summary>
        /// Serializes template listing, adding, removing and renaming so that a read never
        /// interleaves with a write to the library; only GetTemplatesAsync passes a cancellation
        /// token while waiting for it.
        /// </summary>
        private readonly AsyncLock mTemplateOperationsLock = new AsyncLock();
        private readonly IWebClient mWebClient;
        private readonly IFileSystem mFileSystem;
        private readonly IMessageDialog mMessageDialog;
        private readonly ISettingsManager mSettingsManager;
        private readonly Model.IItemsManager mItemsManager;
        private readonly IItemPreviewsManager mItemPreviewsManager;
        private readonly IMaxAssetsManager mMaxAssetsManager;
        private readonly IPreviewsGenerator mPreviewsGenerator;
        private readonly IFileContentService mFileContentService;
        private readonly IPermissionsManager mPermissionsManager;
        private readonly IFolderBrowserDialog mFolderBrowserDialog;
        /// <summary>
        /// Held as the array made in the constructor, so the repeated Any, FirstOrDefault and Where
        /// queries run over a fixed set instead of re-enumerating the imported sequence.
        /// </summary>
        private readonly IEnumerable<IItemPreviewWithStudioGenerator> mGenerators;
        private readonly IItemPreviewWithStudioGenerationSettingsProvider mSettingsProvider;
        private readonly ActionsStorage mActionsStorage;
        private readonly StudioDownloader mStudioDownloader;
        private readonly StudiosWebRepository mStudiosWebRepository;
        private readonly FinishedActionsStorage mFinishedActionsStorage;
        private readonly GeneratePreviewsActionsExecutor mExecutionManager;
        /// <summary>
        /// Holds the current studios library root path; almost every method here reads or assigns
        /// it through StudiosLibraryRootDirectoryPath, and the StudiosDirectoryPath property
        /// exposes it.
        /// </summary>
        private readonly StudiosInFileSystemService mStudiosInFileSystemService;

        /// <summary>
        /// Set the first time GetLocalStudiosAsync reaches the folder migration, so moving studios
        /// into the subfolder is attempted at most once per instance.
        /// </summary>
        private bool mHasUpdatedLocalStudiosDirectory;

        [ImportingConstructor]
        public ItemPreviewWithStudioGenerationManager(
            IWebClient webClient,
            ISQLiteUtil sQLiteUtil,
            IFileSystem fileSystem, 
            IMessageDialog messageDialog,
            ISettingsManager settingsManager,
            Model.IItemsManager itemsManager,
            IItemPreviewsManager itemPreviewsManager,
            IMaxAssetsManager maxAssetsManager,
            IPreviewsGenerator previewsGenerator,
            IFileContentService fileContentService,
            IPermissionsManager permissionsManager,
            IFolderBrowserDialog folderBrowserDialog,
            IItemPreviewWithStudioGenerationSettingsProvider settingsProvider,
            [ImportMany]IEnumerable<IItemPreviewWithStudioGenerator> generators)
        {
            mWebClient = webClient;
            mFileSystem = fileSystem;
            mItemPreviewsManager = itemPreviewsManager;
            mMessageDialog = messageDialog;
            mSettingsManager = settingsManager;
            mMaxAssetsManager = maxAssetsManager;
            mPreviewsGenerator = previewsGenerator;
            mFileContentService = fileContentService;
            mFolderBrowserDialog = folderBrowserDialog;
            mSettingsProvider = settingsProvider;
            mGenerators = generators.ToArray();
            mItemsManager = itemsManager;
            mPermissionsManager = permissionsManager;

            // The helpers are built here rather than imported, so they share this instance's file
            // system, settings and permission services; the executor and the downloader receive
            // the same storage and studio service objects that this class uses when restoring
            // saved actions.
            mActionsStorage = new ActionsStorage(mFileSystem, mSettingsManager);
            mFinishedActionsStorage = new FinishedActionsStorage(fileSystem, sQLiteUtil, settingsManager);
            mStudiosWebRepository = new StudiosWebRepository(mWebClient);
            mStudiosInFileSystemService = new StudiosInFileSystemService(fileSystem);
            mExecutionManager = new GeneratePreviewsActionsExecutor(mActionsStorage, mFinishedActionsStorage, permissionsManager);
            mStudioDownloader = new StudioDownloader(mWebClient, mStudiosInFileSystemService);

            // Each handler in the Execution Manager Event Handlers region re-raises the executor's
            // event with this manager as sender.
            mExecutionManager.ActionStarted += OnActionStartedEventHandler;
            mExecutionManager.ActionFinished += OnActionFinishedEventHandler;
            mExecutionManager.ActionsAvailable += OnActionsAvailableEventHandler;
            mExecutionManager.ActionsRemoved += OnActionsRemovedEventHandler;

            // When the setting changes, the handler copies the new path into the studio service
            // and raises StudiosLibraryDirectoryChanged.
            mSettingsProvider.StudiosDirectoryPathChanged += OnSettingsProviderStudiosDirectoryPathChangedEventHandler;
        }

        public IEnumerable<IGeneratePreviewsAction> Actions => mExecutionManager.Actions;

        #region Application Component

        /// <summary>
        /// Prepares the finished-actions storage and seeds the root from settings without prompting
        /// the user. The path may still be empty afterwards. Saved actions are not restored here
        /// but when LoadWorkspaceDataFinished arrives, because restoring them looks items up
        /// through the items manager. Returning Keep keeps the component registered.
        /// </summary>
        public override AppComponentInitResult Initialize()
        {
            mFinishedActionsStorage.Initialize();

            mStudiosInFileSystemService.StudiosLibraryRootDirectoryPath = mSettingsProvider.StudiosDirectoryPath;
            
            MessageBus.RegisterEventHandler<LoadWorkspaceDataFinished>(OnLoadWorkspaceDataFinishedEventHandler, EventRegistrationOptions.None);
            return AppComponentInitResult.Keep;
        }

        public override void BeforeShutDown()
        {
            base.BeforeShutDown();

            // Runs after the base shutdown step; ReleaseResources repeats the same call, so either
            // path turns off the executor's handling of canceled tasks.
            mExecutionManager.DisableCanceledTasksHandling();
        }

        public override void ReleaseResources()
        {
            base.ReleaseResources();

            mExecutionManager.DisableCanceledTasksHandling();
        }

        #endregion

        /// <summary>
        /// True when at least one generator accepts the item format; false when no generators were
        /// imported.
        /// </summary>
        public bool SupportsFormat(FileExtension format)
        {
            return mGenerators.Any(g => g.SupportsFormat(format));
        }

        public bool SupportsStudio(FileExtension studioFormat)
        {
            return mGenerators.Any(g => g.SupportsStudio(studioFormat));
        }

        /// <summary>
        /// Uses the first generator, in import order, that accepts the studio file's extension and
        /// returns its ApplicationName; when none does, returns an empty string, not null.
        /// </summary>
        public string GetHostApp(IPreviewRenderingStudio studio)
        {
            var supportedStudio = mGenerators.FirstOrDefault(g => g.SupportsStudio(studio.StudioFileName.Extension));
            if (supportedStudio != null)
            {
                return supportedStudio.ApplicationName;
            }

            return string.Empty;
        }

        /// <summary>
        /// Makes sure the root path is set and reports whether it ends up non-empty. The body runs
        /// on the thread pool and awaits the dialogs with ConfigureAwait(false), so it does not
        /// resume on the caller's context. If the root is already set, it only resyncs it with
        /// settings. If it is empty, it tries the settings value and then asks the user for a
        /// folder. A user without the ManagePreviewStudiosFolder permission sees the explanatory
        /// message, then an error, and is left with no path, so the result is false.
        /// </summary>
        public Task<bool> EnsureStudiosDirectoryPathAsync()
        {
            return Task.Run(async () =>
            {
                if (mStudiosInFileSystemService.StudiosLibraryRootDirectoryPath.IsNullOrEmpty())
                {
                    DirectoryPath studioDirectoryPath = mSettingsProvider.StudiosDirectoryPath;

                    if (studioDirectoryPath.IsNullOrEmpty())
                    {
                        // Any workspace type other than Personal gets the wording about a folder
                        // that every team member must be able to reach.
                        if (IsFolderSharedBetweenMembers())
                        {
                            await mMessageDialog.ShowInfoWithGotItButtonAsync(
                                "Before starting, you must choose a folder from which all Connecter instances\n\nwithin the team will access the preview studios' files.\n\nEnsure all team members using this feature can access that folder.",
                                 "Got it").ConfigureAwait(continueOnCapturedContext: false);
                        }
                        else
                        {
                            await mMessageDialog.ShowInfoWithGotItButtonAsync(
                                "Before starting, you must choose a folder where\n\nConnecter will store the preview studios' files.",
                               "Got it").ConfigureAwait(continueOnCapturedContext: false);
                        }

                        // The explanatory message comes before the permission check, so a user
                        // without the permission sees it first and then the error.
                        if (!mPermissionsManager.HasPermissionsFor(
                            ItemPermissions.GenerateCustomPreviews.ManagePreviewStudiosFolder))
                        {
                            await mMessageDialog.ShowErrorAsync(
                                "You don't have permissions to update the workspace studios folder").ConfigureAwait(
                                    continueOnCapturedContext: false);
                        }
                        else
                        {
                            DirectoryPath selectedFolder = await mFolderBrowserDialog.BrowseForFolderAsync(
                                "Select Workspace Studios Folder").ConfigureAwait(continueOnCapturedContext: false);

                            // If the browse returns an empty path, nothing is saved to settings
                            // and the root stays empty, so the method returns false.
                            studioDirectoryPath = selectedFolder;

                            if (studioDirectoryPath.IsNotNullOrEmpty())
                            {
                                mSettingsProvider.StudiosDirectoryPath = studioDirectoryPath;
                            }
                        }
                    }

                    // Assigned even when empty, so the root mirrors what was found; the change
                    // event is raised only for a non-empty path.
                    mStudiosInFileSystemService.StudiosLibraryRootDirectoryPath = studioDirectoryPath;

                    if (mStudiosInFileSystemService.StudiosLibraryRootDirectoryPath.IsNotNullOrEmpty())
                    {
                        RaiseStudiosDirectoryPathChanged(
                            mStudiosInFileSystemService.StudiosLibraryRootDirectoryPath);
                    }
                }
                else
                {
                    // The root is already set here. The settings value is adopted only when it is
                    // non-empty and differs, so a newer setting reaches the studio service, while
                    // an empty setting never clears a root that is set.
                    try
                    {
                        DirectoryPath directoryPath = mSettingsProvider.StudiosDirectoryPath;

                        if (directoryPath.IsNotNullOrEmpty()
                            && mStudiosInFileSystemService.StudiosLibraryRootDirectoryPath != directoryPath)
                        {
                            mStudiosInFileSystemService.StudiosLibraryRootDirectoryPath = directoryPath;
                            RaiseStudiosDirectoryPathChanged(
                            mStudiosInFileSystemService.StudiosLibraryRootDirectoryPath);
                        }
                    }
                    catch (Exception exc)
                    {
                        // The exception is logged on a separate task and not rethrown, so the
                        // method still returns a result based on the current root.
                        Task.Run(() => {
                            Log.Error(exc,
                                "Error while ensuring preview studios directory");
                        });
                    }
                }

                return mStudiosInFileSystemService.StudiosLibraryRootDirectoryPath.IsNotNullOrEmpty();
            });
        }

        /// <summary>
        /// Both the permission check and the settings write run inside Task.Run, so anything
        /// VerifyPermissions throws surfaces through the returned task rather than at the call. The
        /// root path itself is not assigned here.
        /// </summary>
        public Task ChangeStudioDirectoryPathAsync(DirectoryPath directoryPath)
        {
            return Task.Run(() =>
            {
                mPermissionsManager.VerifyPermissions(
                    ItemPermissions.GenerateCustomPreviews.ManagePreviewStudiosFolder);

                mSettingsProvider.StudiosDirectoryPath = directoryPath;
                // The event OnSettingsProviderStudiosDirectoryPathChangedEventHandler is going
                // to be raised to update the StudiosInFileSystemService as well
            });
        }

        public Task<IEnumerable<IGeneratePreviewsAction>> GetAllActionsAsync(CancellationToken cancellation)
        {
            return mExecutionManager.GetAllActionsAsync(cancellation);
        }

        /// <summary>
        /// The lock is held across validation and the read, so no template write runs in between. A
        /// failed validation is returned as a Failed result carrying its status instead of being
        /// thrown.
        /// </summary>
        public async Task<GetTemplatesResult> GetTemplatesAsync(CancellationToken cancellation)
        {
            using (await mTemplateOperationsLock.AcquireLockAsync(cancellation)
                .ConfigureAwait(continueOnCapturedContext: false))
            {
                StudiosActionStatus validationStatus = await ValidateStudiosDirectoryAsync()
                    .ConfigureAwait(continueOnCapturedContext: false);

                if (validationStatus == StudiosActionStatus.Successful)
                {
                    IEnumerable<RenderWithStudioTemplate> templates =
                        mStudiosInFileSystemService.GetTemplates(cancellation);

                    return GetTemplatesResult.Successful(templates);
                }
                else
                {
                    return GetTemplatesResult.Failed(validationStatus);
                }
            }
        }

        /// <summary>
        /// The new template gets a fresh Guid, the current UTC time and only the Guids of the given
        /// studios; for studios S1 and S2 it stores exactly their two Guids in that order.
        /// TemplateAdded is raised after the lock is released, so its handlers run without the lock
        /// held.
        /// </summary>
        public async Task<AddTemplateResult> AddTemplateAsync(string name, IEnumerable<IPreviewRenderingStudio> studios)
        {
            RenderWithStudioTemplate newTemplate = null;

            using (await mTemplateOperationsLock.AcquireLockAsync()
                .ConfigureAwait(continueOnCapturedContext: false))
            {
                StudiosActionStatus validationStatus = await ValidateStudiosDirectoryAsync()
                    .ConfigureAwait(continueOnCapturedContext: false); ;

                if (validationStatus == StudiosActionStatus.Successful)
                {
                    newTemplate = new RenderWithStudioTemplate(
                        GuidGenerator.NewGuid(),
                        name,
                        DateTime.UtcNow,
                        studios.Select(s => s.Guid).ToArray());

                    mStudiosInFileSystemService.AddOrUpdateTemplate(newTemplate);
                }
                else
                {
                    // Returning inside the using block releases the lock. This is the only path
                    // that leaves newTemplate null, so the event below always receives the created
                    // template.
                    return AddTemplateResult.Failed(validationStatus);
                }
            }

            RaiseTemplateAdded(newTemplate);

            return AddTemplateResult.Successful(newTemplate);
        }

        /// <summary>
        /// The status starts as Successful and is replaced by a failed validation status.
        /// TemplateRemoved is raised after the lock is released, and only when the removal went
        /// ahead.
        /// </summary>
        public async Task<StudiosActionStatus> RemoveTemplateAsync(IRenderWithStudioTemplate template)
        {
            StudiosActionStatus status = StudiosActionStatus.Successful;

            using (await mTemplateOperationsLock.AcquireLockAsync()
                .ConfigureAwait(continueOnCapturedContext: false))
            {
                StudiosActionStatus validationStatus = await ValidateStudiosDirectoryAsync()
                    .ConfigureAwait(continueOnCapturedContext: false); ;

                if (validationStatus == StudiosActionStatus.Successful)
                {
                    mStudiosInFileSystemService.RemoveTemplate(template);
                }
                else
                {
                    status = validationStatus;
                }
            }

            if (status == StudiosActionStatus.Successful)
            {
                RaiseTemplateRemoved(template);
            }

            return status;
        }

        /// <summary>
        /// Renaming changes the passed object in place before persisting it, so the caller's
        /// instance carries the new name. The cast requires the concrete RenderWithStudioTemplate
        /// type; any other implementation throws InvalidCastException. Unlike add and remove, no
        /// event is raised.
        /// </summary>
        public async Task<StudiosActionStatus> RenameTemplateAsync(IRenderWithStudioTemplate template, string newName)
        {
            using (await mTemplateOperationsLock.AcquireLockAsync()
                .ConfigureAwait(continueOnCapturedContext: false))
            {
                StudiosActionStatus status = StudiosActionStatus.Successful;

                StudiosActionStatus validationStatus = await ValidateStudiosDirectoryAsync()
                    .ConfigureAwait(continueOnCapturedContext: false); ;

                if (validationStatus == StudiosActionStatus.Successful)
                {
                    RenderWithStudioTemplate renderWithStudioTemplate = 
                        (RenderWithStudioTemplate)template;

                    renderWithStudioTemplate.Name = newName;

                    mStudiosInFileSystemService.AddOrUpdateTemplate(renderWithStudioTemplate);
                }
                else
                {
                    status = validationStatus;
                }

                return status;
            }
        }

        /// <summary>
        /// The result of the ensure step is ignored, so the web listing runs even when no root is
        /// set; the action sees the root through the shared studio service. No permission is
        /// checked here.
        /// </summary>
        public async Task<IEnumerable<IPreviewRenderingStudio>> GetStudiosFromWebAsync(CancellationToken cancellation)
        {
            await EnsureStudiosDirectoryPathAsync().ConfigureAwait(continueOnCapturedContext: false);
                
            GetStudiosFromWebAction action = new GetStudiosFromWebAction(
                mStudiosWebRepository,
                mStudiosInFileSystemService,
                new GetStudiosFromWebActionParams(cancellation));

            IEnumerable<IPreviewRenderingStudio> studios = await action.ExecuteAsync().ConfigureAwait(continueOnCapturedContext: false);

            return studios;
        }

        /// <summary>
        /// Cancellation is checked after validation and after listing, not during validation, so a
        /// canceled call may already have shown folder dialogs. On the first successful call the
        /// one-time folder migration runs before the library is read.
        /// </summary>
        public async Task<GetLocalStudiosResult> GetLocalStudiosAsync(CancellationToken cancellation)
        {
            StudiosActionStatus validationStatus = await ValidateStudiosDirectoryAsync()
                .ConfigureAwait(continueOnCapturedContext: false);

            cancellation.ThrowIfCancellationRequested();

            if (validationStatus == StudiosActionStatus.Successful)
            {
                UpdateLocalStudiosLibraryFolderStructure();

                IEnumerable<PreviewRenderingStudio> studios =
                    mStudiosInFileSystemService.GetStudios(cancellation);

                cancellation.ThrowIfCancellationRequested();

                return GetLocalStudiosResult.Successful(studios);
            }
            else
            {
                return GetLocalStudiosResult.Failed(validationStatus);
            }
        }

        /// <summary>
        /// The permission is verified before the directory check, so a caller without
        /// AddAndManagePreviewStudios never gets the folder prompt. The returned status reflects
        /// validation only; the download's own outcome is not inspected. StudiosDownloaded is
        /// raised once ExecuteAsync completes without throwing. The studio must be a concrete
        /// PreviewRenderingStudio for the cast.
        /// </summary>
        public async Task<StudiosActionStatus> DownloadStudioAsync(IPreviewRenderingStudio studio)
        {
            mPermissionsManager.VerifyPermissions(ItemPermissions.GenerateCustomPreviews.AddAndManagePreviewStudios);

            StudiosActionStatus validationStatus = await ValidateStudiosDirectoryAsync()
                .ConfigureAwait(continueOnCapturedContext: false);

            if (validationStatus == StudiosActionStatus.Successful)
            {
                DownloadStudioAction action = new DownloadStudioAction(mWebClient,
                    mStudiosInFileSystemService,
                    new DownloadStudioActionParams((PreviewRenderingStudio)studio));

                await action.ExecuteAsync().ConfigureAwait(continueOnCapturedContext: false);

                RaiseStudioDownloaded(studio);
            }

            return validationStatus;
        }
        
        /// <summary>
        /// Unlike the download, the action returns its own result. StudiosAdded carries the studio
        /// taken from that result, and is raised only when the result is successful. A failed
        /// validation yields AddStudioResult.Failed without running the action.
        /// </summary>
        public async Task<AddStudioResult> AddNewStudioAsync(PreviewRenderingStudioDetails details)
        {
            mPermissionsManager.VerifyPermissions(ItemPermissions.GenerateCustomPreviews.AddAndManagePreviewStudios);

            StudiosActionStatus validationStatus = await ValidateStudiosDirectoryAsync()
                .ConfigureAwait(continueOnCapturedContext: false);

            AddStudioResult addNewStudioResult;

            if (validationStatus == StudiosActionStatus.Successful)
            {
                AddNewStudioAction action = new AddNewStudioAction(mFileSystem,
                mSettingsManager,
                mMaxAssetsManager,
                mPreviewsGenerator,
                mStudiosInFileSystemService,
                new AddNewStudioActionParams(details));

                addNewStudioResult = await action.ExecuteAsync().ConfigureAwait(continueOnCapturedContext: false);

                if (addNewStudioResult.IsSuccessful)
                {
                    RaiseStudioAdded(addNewStudioResult.Studio);
                }
            }
            else
            {
                addNewStudioResult = AddStudioResult.Failed(validationStatus);
            }

            return addNewStudioResult;
        }
        
        /// <summary>
        /// The whole body runs on the thread pool, so a failed permission check surfaces through
        /// the returned task. The studio must be a concrete PreviewRenderingStudio. The status
        /// comes from validation alone, and StudiosUpdated carries the studio object that was
        /// passed in.
        /// </summary>
        public Task<StudiosActionStatus> UpdateStudioAsync(IPreviewRenderingStudio studio, PreviewRenderingStudioDetails details)
        {
            return Task.Run(async () =>
            {
                mPermissionsManager.VerifyPermissions(ItemPermissions.GenerateCustomPreviews.AddAndManagePreviewStudios);

                StudiosActionStatus validationStatus = await ValidateStudiosDirectoryAsync()
                    .ConfigureAwait(continueOnCapturedContext: false);

                if (validationStatus == StudiosActionStatus.Successful)
                {
                    UpdateStudioAction action = new UpdateStudioAction(mFileSystem,
                    mSettingsManager,
                    mMaxAssetsManager,
                    mPreviewsGenerator,
                    mStudiosInFileSystemService,
                    new UpdateStudioActionParams((PreviewRenderingStudio)studio, details));

                    await action.ExecuteAsync().ConfigureAwait(continueOnCapturedContext: false);

                    RaiseStudioUpdated(studio);
                }

                return validationStatus;
            });
        }
        
        /// <summary>
        /// StudiosRemoved is raised only when DeleteStudio returns true; a false result still
        /// returns Successful, because the status comes from validation alone.
        /// </summary>
        public Task<StudiosActionStatus> RemoveStudioAsync(IPreviewRenderingStudio studio)
        {
            return Task.Run(async () =>
            {
                mPermissionsManager.VerifyPermissions(ItemPermissions.GenerateCustomPreviews.AddAndManagePreviewStudios);

                StudiosActionStatus validationStatus = await ValidateStudiosDirectoryAsync()
                    .ConfigureAwait(continueOnCapturedContext: false);

                if (validationStatus == StudiosActionStatus.Successful)
                {
                    if (mStudiosInFileSystemService.DeleteStudio(studio))
                    {
                        RaiseStudioRemoved(studio);
                    }
                }

                return validationStatus;
            });
        }

        /// <summary>
        /// Works on explicit source and destination paths and does not use the studio root,
        /// permissions or validation. External files are always included, since skipExternalFiles
        /// is false.
        /// </summary>
        public async Task<PackageStudioResult> PackageStudioAsync(DirectoryPath destDirectoryPath, FilePath studioFilePath, PackagePreviewRenderingStudioDetails details)
        {
            PackageStudioAction action = new PackageStudioAction(
                mFileSystem,
                mMaxAssetsManager,
                mPreviewsGenerator,
                new PackageStudioActionParams(
                    studioFilePath,
                    destDirectoryPath,
                    skipExternalFiles: false,
                    details: details));

            return await action.ExecuteAsync().ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Writes the manifest into the given directory with the help of the web repository; like
        /// packaging, it neither validates the studio root nor checks permissions.
        /// </summary>
        public async Task GenerateLibraryManifestAsync(DirectoryPath destDirectoryPath)
        {
            GenerateLibraryManifestAction action = new GenerateLibraryManifestAction(
                mFileSystem,
                mStudiosWebRepository,
                new GenerateLibraryManifestActionParams(destDirectoryPath));

            await action.ExecuteAsync().ConfigureAwait(continueOnCapturedContext: false);
        }

        public Task RemoveFinishedActionsAsync()
        {
            return mExecutionManager.RemoveFinishedActionsAsync();
        }

        /// <summary>
        /// Two permission checks run first, then the ensure step, whose result is not checked. For
        /// each item, every generator that accepts the item's format is paired with every chosen
        /// studio that generator supports, one action per pair. Example: item A with generator G1
        /// (supports S1) and G2 (supports S1 and S2), and item B with no generator, give three
        /// actions, compatibleFormatsCount 1, actionsCount 1 and a total of 2. actionsCount is
        /// incremented for items that produced no action.
        /// </summary>
        public async Task<StartGeneratePreviewsResult> StartGeneratePreviewActionsAsync(
            IEnumerable<IBaseItem> items,
            IEnumerable<IPreviewRenderingStudio> studios,
            IPreviewWithStudioGenerationSettings settings)
        {
            mPermissionsManager.VerifyPermissions(ItemPermissions.AddCustomPreviews);
            mPermissionsManager.VerifyPermissions(ItemPermissions.GenerateCustomPreviews.GeneratePreviews);

            await EnsureStudiosDirectoryPathAsync().ConfigureAwait(continueOnCapturedContext: false);

            int actionsCount = 0;
            int compatibleFormatsCount = 0;

            List<GeneratePreviewWithStudioAction> actions = new List<GeneratePreviewWithStudioAction>();
            foreach (IBaseItem item in items)
            {
                bool itemHasSomeSupportedFormat = false;
                IEnumerable<IItemPreviewWithStudioGenerator> generator = mGenerators.Where(g => g.SupportsFormat(item.Extension));

                foreach (IItemPreviewWithStudioGenerator g in generator)
                {
                    foreach (var studio in studios)
                    {
                        if (g.SupportsStudio(studio.StudioFileName.Extension))
                        {
                            itemHasSomeSupportedFormat = true;

                            var action = new GeneratePreviewWithStudioAction(
                                mFileSystem,
                                mSettingsManager,
                                mItemPreviewsManager,
                                mFileContentService,
                                g,
                                mStudioDownloader,
                                new GeneratePreviewWithStudioActionParams(item, studio, settings));

                            // The one-millisecond delay below also moves the rest of the loop onto
                            // the thread pool, because it is awaited with ConfigureAwait(false).
                            actions.Add(action);

                            // Try not to freeze the UI when there are a lot of actions
                            await Task.Delay(TimeSpan.FromMilliseconds(1)).ConfigureAwait(continueOnCapturedContext: false);
                        }
                    }
                }

                if (itemHasSomeSupportedFormat)
                {
                    compatibleFormatsCount++;
                }
                else
                {
                    actionsCount++;
                }
            }

            // An empty list is never handed to the executor. The executor call's result is not
            // awaited here.
            if (actions.Any())
            {
                mExecutionManager.ExecuteAsync(actions);
            }

            // items is enumerated again for the total, so a lazily built sequence is evaluated a
            // second time.
            return new StartGeneratePreviewsResult(
                compatibleFormatsCount,
                actionsCount,
                items.Count());
        }

        #region Private Methods

        /// <summary>
        /// Rebuilds generation actions saved in the actions storage. When the root is empty it
        /// falls back to the settings path, and it discards all saved states if no root can be
        /// found. Each state is resolved to an item and to a studio from the local library;
        /// unresolved states are removed one at a time. The remaining states become actions that
        /// keep their saved ActionGuid and settings, the storage is cleared, and the actions go to
        /// the executor. Any exception is logged and the storage is cleared.
        /// </summary>
        private async Task StartSavedActionsIfAnyAsync()
        {
            try
            {
                IEnumerable<ActionState> actionStates = await mActionsStorage.GetActionStatesAsync()
                    .ConfigureAwait(continueOnCapturedContext: false);

                if (actionStates.Any())
                {
                    // Only the settings value is used here; unlike
                    // EnsureStudiosDirectoryPathAsync, the user is never prompted.
                    if (mStudiosInFileSystemService.StudiosLibraryRootDirectoryPath.IsNullOrEmpty())
                    {
                        DirectoryPath pathFromSettings = mSettingsProvider.StudiosDirectoryPath;

                        if (pathFromSettings.IsNotNullOrEmpty())
                        {
                            mStudiosInFileSystemService.StudiosLibraryRootDirectoryPath = pathFromSettings;
                        }
                    }

                    if (mStudiosInFileSystemService.StudiosLibraryRootDirectoryPath.IsNullOrEmpty())
                    {
                        // Without a root the saved studios cannot be listed, so every saved state
                        // is dropped.
                        mActionsStorage.ClearStorageAsync();

                        return;
                    }

                    IEnumerable<PreviewRenderingStudio> studios =
                        mStudiosInFileSystemService.GetStudios(CancellationToken.None);

                    List<GeneratePreviewWithStudioAction> actions = new List<GeneratePreviewWithStudioAction>();
                    foreach (ActionState actionState in actionStates)
                    {
                        IBaseItem item = null;

                        // The Guid lookup takes precedence over the file path. A state with
                        // neither leaves item null and is removed below.
                        if (actionState.ItemGuid.IsNotNullOrEmpty())
                        {
                            item = await mItemsManager.GetItemByGuidAsync(actionState.ItemGuid)
                                .ConfigureAwait(continueOnCapturedContext: false);
                        }
                        else if (actionState.ItemFilePath.IsNotNullOrEmpty())
                        {
                            item = await mItemsManager.GetItemForAsync(
                                actionState.ItemFilePath).ConfigureAwait(continueOnCapturedContext: false);
                        }

                        // Studios are matched by Guid against the library listed once before the
                        // loop.
                        PreviewRenderingStudio studio = studios.FirstOrDefault(s => s.Guid == actionState.StudioGuid);

                        if (item == null
                            || studio == null)
                        {
                            await mActionsStorage.RemoveStateForActionAsync(actionState.ActionGuid)
                               .ConfigureAwait(continueOnCapturedContext: false);

                            continue;
                        }
                        
                        IEnumerable<IItemPreviewWithStudioGenerator> generator =
                            mGenerators.Where(g => g.SupportsFormat(item.Extension));

                        // Uses the same pairing as StartGeneratePreviewActionsAsync, but for the
                        // single saved studio. If no generator now supports the pair, the state
                        // produces no action and is lost when the storage is cleared.
                        foreach (IItemPreviewWithStudioGenerator g in generator)
                        {
                            if (g.SupportsStudio(studio.StudioFileName.Extension))
                            {
                                var action = new GeneratePreviewWithStudioAction(
                                    actionState.ActionGuid,
                                    mFileSystem,
                                    mSettingsManager,
                                    mItemPreviewsManager,
                                    mFileContentService,
                                    g,
                                    mStudioDownloader,
                                    new GeneratePreviewWithStudioActionParams(item, studio, actionState.Settings));

                                actions.Add(action);
                            }
                        }
                    }

                    // Cleared only after every state has been read. The executor receives the list
                    // even when it is empty.
                    await mActionsStorage.ClearStorageAsync().ConfigureAwait(continueOnCapturedContext: false);

                    mExecutionManager.ExecuteAsync(actions);
                }
            }
            catch(Exception exc)
            {
                Log.Error(exc, "Error while reading actions from storage");

                mActionsStorage.ClearStorageAsync();
            }
        }

        /// <summary>
        /// Checks run in this order: no root gives StudiosDirectoryNotSet, a root absent on disk
        /// gives StudiosDirectoryMissingFromFS, and anything else gives Successful. The ensure step
        /// can prompt the user, so every caller of this method may show dialogs when no root is
        /// set.
        /// </summary>
        private async Task<StudiosActionStatus> ValidateStudiosDirectoryAsync()
        {
            await EnsureStudiosDirectoryPathAsync().ConfigureAwait(continueOnCapturedContext: false);

            StudiosActionStatus status = StudiosActionStatus.Successful;

            if (mStudiosInFileSystemService.StudiosLibraryRootDirectoryPath.IsNullOrEmpty())
            {
                status = StudiosActionStatus.StudiosDirectoryNotSet;
            }
            else if (!mFileSystem.DirectoryExists(mStudiosInFileSystemService.StudiosLibraryRootDirectoryPath))
            {
                status = StudiosActionStatus.StudiosDirectoryMissingFromFS;
            }

            return status;
        }

        /// <summary>
        /// The flag is set before the move, so a failing move is logged once and not attempted
        /// again for this instance.
        /// </summary>
        private void UpdateLocalStudiosLibraryFolderStructure()
        {
            if (mHasUpdatedLocalStudiosDirectory)
            {
                return;
            }

            mHasUpdatedLocalStudiosDirectory = true;

            try
            {
                mStudiosInFileSystemService.MoveStudiosInRootFolderToStudiosSubfolder();
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Error while updating local studios directory");
            }
        }

        /// <summary>
        /// Any workspace type other than Personal counts as shared between members.
        /// </summary>
        private bool IsFolderSharedBetweenMembers()
        {
            return mSettingsManager.ActiveWorkspace.WorkspaceType != WorkspaceType.Personal;
        }

        /// <summary>
        /// StartSavedActionsIfAnyAsync is started without being awaited; its own try/catch logs any
        /// failure.
        /// </summary>
        private void OnLoadWorkspaceDataFinishedEventHandler(LoadWorkspaceDataFinished evnt)
        {
            StartSavedActionsIfAnyAsync();
        }

        #region Execution Manager Event Handlers

        public event SingleValueArgsEventHandler<IGeneratePreviewsAction> ActionStarted;

        public event SingleValueArgsEventHandler<IGeneratePreviewsAction> ActionFinished;

        public event SingleValueArgsEventHandler<IEnumerable<IGeneratePreviewsAction>> ActionsAvailable;

        public event SingleValueArgsEventHandler<IEnumerable<Guid>> ActionsRemoved;

        /// <summary>
        /// Each forwarder passes the executor's args through unchanged with this manager as sender;
        /// nothing is raised when there are no subscribers.
        /// </summary>
        private void OnActionStartedEventHandler(object sender, SingleValueEventArgs<IGeneratePreviewsAction> e)
        {
            ActionStarted?.Invoke(this, e);
        }

        private void OnActionFinishedEventHandler(object sender, SingleValueEventArgs<IGeneratePreviewsAction> e)
        {
            ActionFinished?.Invoke(this, e);
        }

        private void OnActionsAvailableEventHandler(object sender, SingleValueEventArgs<IEnumerable<IGeneratePreviewsAction>> e)
        {
            ActionsAvailable?.Invoke(this, e);
        }

        private void OnActionsRemovedEventHandler(object sender, SingleValueEventArgs<IEnumerable<Guid>> e)
        {
            ActionsRemoved?.Invoke(this, e);
        }

        #endregion

        /// <summary>
        /// Assigns the root and raises the event unconditionally, including for an empty path and
        /// for a value equal to the current root.
        /// </summary>
        private void OnSettingsProviderStudiosDirectoryPathChangedEventHandler(object sender, SingleValueEventArgs<DirectoryPath> e)
        {
            mStudiosInFileSystemService.StudiosLibraryRootDirectoryPath = e.Value;

            RaiseStudiosDirectoryPathChanged(e.Value);
        }

        #region Events

        /// <summary>
        /// Returns the studio service's current root, not the saved setting.
        /// </summary>
        public DirectoryPath StudiosDirectoryPath =>
            mStudiosInFileSystemService.StudiosLibraryRootDirectoryPath;

        /// <summary>
        /// The studio events are typed as collections, but the Raise methods below always send a
        /// one-element array.
        /// </summary>
        public event SingleValueArgsEventHandler<IEnumerable<IPreviewRenderingStudio>> StudiosAdded;

        public event SingleValueArgsEventHandler<IEnumerable<IPreviewRenderingStudio>> StudiosUpdated;

        public event SingleValueArgsEventHandler<IEnumerable<IPreviewRenderingStudio>> StudiosRemoved;

        public event SingleValueArgsEventHandler<IEnumerable<IPreviewRenderingStudio>> StudiosDownloaded;

        public event SingleValueArgsEventHandler<IRenderWithStudioTemplate> TemplateAdded;

        public event SingleValueArgsEventHandler<IRenderWithStudioTemplate> TemplateRemoved;

        public event SingleValueArgsEventHandler<DirectoryPath> StudiosLibraryDirectoryChanged;

        /// <summary>
        /// Wraps the single studio in a one-element array to fit the collection-typed event; the
        /// update, removal and download raisers below do the same.
        /// </summary>
        private void RaiseStudioAdded(IPreviewRenderingStudio studio)
        {
            StudiosAdded?.Invoke(this,
                new SingleValueEventArgs<IEnumerable<IPreviewRenderingStudio>>(new IPreviewRenderingStudio[] { studio }));
        }

        private void RaiseStudioUpdated(IPreviewRenderingStudio studio)
        {
            StudiosUpdated?.Invoke(this,
                new SingleValueEventArgs<IEnumerable<IPreviewRenderingStudio>>(new IPreviewRenderingStudio[] { studio }));
        }

        private void RaiseStudioRemoved(IPreviewRenderingStudio studio)
        {
            StudiosRemoved?.Invoke(this,
                new SingleValueEventArgs<IEnumerable<IPreviewRenderingStudio>>(new IPreviewRenderingStudio[] { studio }));
        }

        private void RaiseStudioDownloaded(IPreviewRenderingStudio studio)
        {
            StudiosDownloaded?.Invoke(this,
                new SingleValueEventArgs<IEnumerable<IPreviewRenderingStudio>>(new IPreviewRenderingStudio[] { studio }));
        }

        private void RaiseTemplateAdded(IRenderWithStudioTemplate template)
        {
            TemplateAdded?.Invoke(this, new SingleValueEventArgs<IRenderWithStudioTemplate>(template));
        }

        private void RaiseTemplateRemoved(IRenderWithStudioTemplate template)
        {
            TemplateRemoved?.Invoke(this, new SingleValueEventArgs<IRenderWithStudioTemplate>(template));
        }

        /// <summary>
        /// Raised by EnsureStudiosDirectoryPathAsync when it sets or resyncs a non-empty root, and
        /// by the settings change handler for any value.
        /// </summary>
        private void RaiseStudiosDirectoryPathChanged(DirectoryPath directoryPath)
        {
            StudiosLibraryDirectoryChanged?.Invoke(this, new SingleValueEventArgs<DirectoryPath>(directoryPath));
        }

        #endregion

        #endregion
    }
}
