/*
 * Runs preview-image synchronisation for one web catalog as background work, one operation at a
 * time. Start launches a sync action on the constructor's token. StartResyncAllPreviews and
 * DeleteAllPreviews cancel whatever is running, record the requested action in stored progress,
 * and then launch a new sync action on a fresh token. An async lock serialises the progress setup
 * and the sync actions, and a reporter shows the process's status and lets it be stopped from
 * outside. The current action is kept in a field so the state properties can look at it while it
 * runs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using sybelio;
using sybelio.Diagnostics;
using Connecter.Extensibility;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Threading;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    /// <summary>
    /// Holds a catalog Guid, an item and a cancellation token together; the private setters mean
    /// the values cannot change after construction.
    /// </summary>
    internal class UploadChangedPreviewsActionParams
    {
        public UploadChangedPreviewsActionParams(Guid webCatalogGuid, IBaseItem item, CancellationToken cancellation)
        {
            Item = item;
            Cancellation = cancellation;
            WebCatalogGuid = webCatalogGuid;
        }

        public IBaseItem Item { get; private set; }
        public Guid WebCatalogGuid { get; private set; }
        public CancellationToken Cancellation { get; private set; }
    }

    internal class ItemPreviewsImagesSynchronizer
    {
        /// <summary>
        /// Both the sync task and the progress setup in RunActionAsync hold this lock for their
        /// whole run, so only one of them works at a time.
        /// </summary>
        private readonly AsyncLock mActionsLock = new AsyncLock();
        private readonly ILocker    mLocker;
        private readonly IWebCatalogsApi mWebCatalogsApi;
        private readonly IPreviewsStorage mPreviewsStorage;
        private readonly IProgressStorage mProgressStorage;
        private readonly IItemPreviewsManager mItemPreviewsManager;
        private readonly ICataloguedItemsContainer mCataloguedItemsContainer;
        private readonly IBackgroundProcessesManager mBackgroundProcessesManager;
        private readonly PreviewMetadataGenerator mPreviewMetadataGenerator;
        private readonly BackgroundProcessReporter mReporter;
        private readonly Guid mWebCatalogGuid;

        /// <summary>
        /// This token and its source are replaced together whenever a new action starts; Start uses
        /// the pair created in the constructor.
        /// </summary>
        private CancellationToken mCancellation;
        private CancellationTokenSource mCancellationTokenSource;
        /// <summary>
        /// Set only while a sync task holds the lock, and null when nothing is running.
        /// </summary>
        private SyncItemsPreviewsAction mCurrentAction;
        private Task mTask;

        public bool IsReuploadingPreviews
        {
            get
            {
                // The field is copied to a local so the null check and the property read use the
                // same instance, even if the sync task clears the field in between.
                var action = mCurrentAction;
                return action != null && action.IsReuploadingPreviews;
            }
        }
        
        public bool IsDeletingPreviews
        {
            get
            {
                var action = mCurrentAction;
                return action != null && action.IsDeletingPreviews;
            }
        }

        public ItemPreviewsImagesSynchronizer(ILocker locker, IWebCatalogsApi webCatalogsApi,
                                              IPreviewsStorage previewsStorage, IProgressStorage progressStorage, 
                                              IItemPreviewsManager itemPreviewsManager,
                                              ICataloguedItemsContainer cataloguedItemsContainer,
                                              IBackgroundProcessesManager backgroundProcessesManager,
                                              PreviewMetadataGenerator previewMetadataGenerator,
                                              Guid webCatalogGuid)
        {
            mLocker = locker;
            mWebCatalogsApi = webCatalogsApi;
            mProgressStorage = progressStorage;
            mPreviewsStorage = previewsStorage;

            mItemPreviewsManager = itemPreviewsManager;
            mCataloguedItemsContainer = cataloguedItemsContainer;
            mBackgroundProcessesManager = backgroundProcessesManager;
            mPreviewMetadataGenerator = previewMetadataGenerator;
            mWebCatalogGuid = webCatalogGuid;

            mCancellationTokenSource = new CancellationTokenSource();
            mCancellation = mCancellationTokenSource.Token;
            
            // The reporter cannot start the process from outside (canStart is false and there is
            // no start action), and its stop action cancels the same way Stop does.
            mReporter = new BackgroundProcessReporter(
                name: "Web Catalog Previews Updater",
                description: "Updates changes to the preview images to the web catalog",
                startupType: BackgroundProcessStartupType.Automatic,
                canStart: false,
                canStop: true,
                canChangeStartupType: false,
                maxActivitiesCount: 20,
                startAction: null,
                stopAction: async () => Stop()
            );
        }

        public void Start()
        {
            StartSyncPreviewsTask(mCancellation);
        }

        public void Stop()
        {
            CancelCurrentOperation();
        }
        
        public void StopAndWaitForCompletion()
        {
            CancelCurrentOperation();
            
            // mTask stays null until a sync task has been started, and it refers only to the most
            // recently started one.
            if (mTask != null)
            {
                mTask.Wait();
            }
        }

        public void StartResyncAllPreviews()
        {
            // Cancelling first makes a running action stop and release the lock; the fresh source
            // is created afterwards so the new action is not cancelled as soon as it starts.
            CancelCurrentOperation();
            
            mCancellationTokenSource = new CancellationTokenSource();
            mCancellation = mCancellationTokenSource.Token;
            
            // The returned task is not awaited, so this method returns at RunActionAsync's first
            // incomplete await while the setup continues in the background.
            RunActionAsync(ProgressPreviewsAction.ReuploadAllPreviews, mCancellation);
        }

        public void DeleteAllPreviews()
        {
            CancelCurrentOperation();
            
            mCancellationTokenSource = new CancellationTokenSource();
            mCancellation = mCancellationTokenSource.Token;
            
            RunActionAsync(ProgressPreviewsAction.DeleteStoredPreviews, mCancellation);
        }
        
        private void CancelCurrentOperation()
        {
            // The check means repeated Stop calls cancel the current source only once.
            if (!mCancellationTokenSource.IsCancellationRequested)
            {
                mCancellationTokenSource.Cancel();
            }
        }
        
        private void StartSyncPreviewsTask(CancellationToken cancellation)
        {
            // Each call replaces mTask, so StopAndWaitForCompletion waits only for the latest sync
            // task.
            mTask = Task.Run(async () =>
            {
                // If the token is cancelled while this waits for the lock, the task ends before
                // any action is created.
                using (await mActionsLock.AcquireLockAsync(cancellation).ConfigureAwait(false))
                {
                    mCurrentAction = new SyncItemsPreviewsAction(mLocker, mWebCatalogsApi,
                                                                 mPreviewsStorage, mProgressStorage,
                                                                 mItemPreviewsManager, mCataloguedItemsContainer,
                                                                 mBackgroundProcessesManager, mPreviewMetadataGenerator,
                                                                 mReporter, mWebCatalogGuid, cancellation);
    
                    try
                    {
                        await mCurrentAction.ExecuteAsync().ConfigureAwait(false);
                    }
                    catch (OperationCanceledException) { }
                    catch (Exception) { }
                    finally
                    {
                        // Clearing the field in finally makes IsReuploadingPreviews and
                        // IsDeletingPreviews return false once the action ends, whether it
                        // finished, was cancelled or failed.
                        mCurrentAction = null;
                    }
                }
            });
        }

        private async Task RunActionAsync(ProgressPreviewsAction action, CancellationToken cancellation)
        {
            try
            {
                using (await mActionsLock.AcquireLockAsync(cancellation).ConfigureAwait(false))
                {
                    mReporter.Status = BackgroundProcessStatus.Initializing;
                    
                    try
                    {
                        var progress = await mProgressStorage.GetOrCreateProgressAsync(action).ConfigureAwait(false);
                        // Progress is reset, marked with the requested action and saved before the
                        // sync task starts, so the action begins from cleared progress for that
                        // operation.
                        progress.Reset();
                        progress.Action = action;
                        await mProgressStorage.SavePreviewsSyncProgressAsync(progress).ConfigureAwait(false);
                        
                        // This runs while the lock is held, so the new task's own AcquireLockAsync
                        // waits until this using block exits, which is after the progress has been
                        // saved.
                        StartSyncPreviewsTask(cancellation);
                    }
                    catch (OperationCanceledException)
                    {
                        mReporter.Status = BackgroundProcessStatus.Stopped;
                    }
                    catch (Exception)
                    {
                        mReporter.Status = BackgroundProcessStatus.Errored;
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while starting reupload operation");
            }
        }
    }
}
