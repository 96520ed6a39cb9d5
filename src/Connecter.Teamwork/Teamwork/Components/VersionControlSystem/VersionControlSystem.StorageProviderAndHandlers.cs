/*
 * Sets up the version control system's storage backend, builds its version actions and reacts to
 * workspace messages. InitializeStorageProvider picks one storage provider by the workspace data
 * store type, and every provider shares a path provider scoped to the version control guid. The
 * add-version factory passes that provider and the shared managers to each new action, so the
 * provider has to be set first. When catalogued items load, stored version details are attached to
 * the items, workspace event handling is registered and restoring of stored content starts. On
 * shutdown the preview download directory is removed, and batch executor start events are raised
 * again as this object's ActionStarted.
 */
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Teamwork.DataAccess;
using Connecter.Workspace;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Teamwork.Components.VersionControlSystem.AmazonS3;
using Connecter.Teamwork.Components.VersionControlSystem.Azure;
using Connecter.Teamwork.Components.VersionControlSystem.Dropbox;
using Connecter.Teamwork.Components.VersionControlSystem.Google.Drive;
using Connecter.Teamwork.Components.VersionControlSystem.Google.ObjectStorage;
using Connecter.Teamwork.Components.VersionControlSystem.InFolder;
using Connecter.Teamwork.Components.VersionControlSystem.OneDrive;
using Connecter.UI;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal partial class VersionControlSystem : Connecter.Model.Items.IVersionControlSystem, IActionsWithExuctionStatusManager<IVersionControlItemAction>
    {
        public Task RemoveFinishedActionsAsync()
        {
            // Returns the batch executor's task as is, so callers await the executor's own removal
            // of finished actions.
            return mBatchExecutor.RemoveFinishedActionsAsync();
        }

        private void InitializeStorageProvider(Guid versionControlGuid, WorkspaceDataStoreInfo storageProviderInfo)
        {
            // Combines the storage schema with the version control guid, so each provider's
            // storage paths carry this version control's prefix.
            var pathProvider = new WithVersionControlPrefixStoragePathProvider(mStorageSchema, versionControlGuid);

            // A type with no case leaves mStorageProvider unchanged and throws nothing. Each
            // hosted provider casts ActiveWorkspace to IHostedTeamworkWorkspace, so another
            // workspace kind throws InvalidCastException here.
            switch (storageProviderInfo.Type)
            {
                case WorkspaceDataStoreType.Dropbox:
                    mStorageProvider = new DropboxStorageProvider(mConnecterAppApi, pathProvider, mTeamworkModuleState, storageProviderInfo.AccessToken);
                    return;
                case WorkspaceDataStoreType.OneDrive:
                    mStorageProvider = new OneDriveStorageProvider(mConnecterAppApi, pathProvider, (IHostedTeamworkWorkspace)mTeamworkModuleState.ActiveWorkspace, storageProviderInfo.AccessToken);
                    return;
                case WorkspaceDataStoreType.GoogleDrive:
                    mStorageProvider = new GoogleDriveStorageProvider(mConnecterAppApi, pathProvider, (IHostedTeamworkWorkspace)mTeamworkModuleState.ActiveWorkspace, storageProviderInfo.GoogleDriveStorgeData);
                    return;
                case WorkspaceDataStoreType.Local:
                    // The local store needs only the file system and a directory path, with no app
                    // API or workspace.
                    mStorageProvider = new InFolderStorageProvider(mFileSystem, pathProvider, storageProviderInfo.LocalDirectoryPath);
                    return;
                case WorkspaceDataStoreType.GoogleObjectStore:
                    mStorageProvider = new GoogleObjectStorageStorageProvider(mConnecterAppApi, pathProvider, (IHostedTeamworkWorkspace)mTeamworkModuleState.ActiveWorkspace, storageProviderInfo.GoogleObjectStorageData);
                    return;
                case WorkspaceDataStoreType.AzureBlobStore:
                    mStorageProvider = new AzureBlobStoreStorageProvider(mConnecterAppApi, pathProvider, (IHostedTeamworkWorkspace)mTeamworkModuleState.ActiveWorkspace, storageProviderInfo.AzureBlobStorageData);
                    return;
                case WorkspaceDataStoreType.AmazonS3:
                    mStorageProvider = new AmazonS3StorageProvider(mConnecterAppApi, pathProvider, (IHostedTeamworkWorkspace)mTeamworkModuleState.ActiveWorkspace, storageProviderInfo.AWSStorageData);
                    return;
            }
        }

        private AddNewVersionAction CreateAddNewVersionAction(AddNewVersionTarget target, AddNewVersionContentSource contentSource, IEnumerable<Status> statuses, string comment, IEnumerable<CustomVersionPreviewSource> customPreviewSource, string description, IProgress<StoreFileContentProgressData> uploadProgress)
        {
            // The publisher takes the current User's Guid and Name when the action is created, not
            // when it runs.
            var versionPublisher = new VersionPublisher(User.Guid, User.Name);
            var actionParams = new AddNewVersionActionParams(
                target,
                description,
                statuses,
                customPreviewSource, comment,
                versionPublisher,
                contentSource,
                uploadProgress);

            // The action gets mStorageProvider as it is now, so InitializeStorageProvider must
            // have run before for the upload to reach a store.
            return new AddNewVersionAction(mFileSystem, mItemsManager, mStorageProvider, mImageFilesManager,
                mPreviewsGenerator,
                mTransactionManager, mItemPreviewsManager, mWorkspaceServiceProvider, actionParams);
        }
        

        private RollbackToVersionAction CreateRollbackAction(IBaseItem item, IVersionDetails version, string description, IProgress<StoreFileContentProgressData> uploadProgress)
        {
            var actionParams = new RollbackToVersionActionParams(
                item,
                version,
                description,
                uploadProgress);

            // Unlike adding a version, a rollback gets only the transaction manager and workspace
            // service provider, not the storage provider.
            return new RollbackToVersionAction(mTransactionManager, mWorkspaceServiceProvider, actionParams);
        }
        
        private void RaiseIsEnabledChanged()
        {
            // Copying the delegate to a local before the null check keeps a subscriber that leaves
            // between check and call from causing a null call.
            var isEnabledChanged = IsEnabledChanged;
            if (isEnabledChanged != null)
                isEnabledChanged.Invoke(this, EventArgs.Empty);
        }

        private void OnAppIsShuttingDownMessageHandler()
        {
            try
            {
                // Any exception is swallowed so that a failed delete cannot interrupt shutdown.
                mFileSystem.DeleteDirectory(mPreviewDownloadsDirectoryPath, false, false);
            }
            catch (Exception)
            { }
        }

        private void OnCataloguedItemsLoadedEventHandler(CataloguedItemsLoaded message)
        {
            try
            {
                // Reads every stored version detail in one workspace query and groups them by
                // ItemID into a list per item.
                var itemVersions = mWorkspaceServiceProvider.StartWorkspaceQuery(ctx => ctx.ItemVersionsProvider().GetAllVersionDetails()).ToDictionaryOfList(r => r.ItemID);

                // With no stored versions at all, nothing further runs: no event handler is
                // registered and no restore starts.
                if (itemVersions.Any())
                {
                    // Items with no entry are skipped. The cast to BaseItem throws for any other
                    // item type, and the catch below logs it.
                    foreach (var item in message.Items)
                        if (itemVersions.TryGetValue(item.ID, out var versionDetails))
                            ((BaseItem)item).LoadVersions(versionDetails);


                    // Workspace events are handled only from here on, after the items have their
                    // versions loaded.
                    MessageBus.RegisterEventHandler<WorkspaceEventsReceivedDomainEvent>(OnWorkspaceEventReceivedDomainEventHandler);

                    var action = new RestoreStoredContentAction(mFileSystem, mStorageProvider, mTeamworkModuleState,
                        new RestoreStoredContentActionParams(message.Items));
                    // ExecuteAsync is not awaited, so the handler returns while the restore goes
                    // on.
                    action.ExecuteAsync();
                }
            }
            catch (Exception ex)
            {
                // Logging runs on the thread pool so the handler returns without waiting for it.
                Task.Run(() => Log.Error(ex, "Error while loading versions for catalogued items"));
            }
        }

        private void OnWorkspaceEventReceivedDomainEventHandler(WorkspaceEventsReceivedDomainEvent evnt)
        {
            ProcessEvents(evnt.EventDataList);
        }

        private void OnBatchExecutorActionStartedEventHandler(object sender, SingleValueEventArgs<IVersionControlItemAction> e)
        {
            // Same local-copy guard as above. The executor's event args are passed on unchanged,
            // with this object as the sender.
            var actionStarted = ActionStarted;
            if (actionStarted != null)
                actionStarted.Invoke(this, e);
        }
    }
}
