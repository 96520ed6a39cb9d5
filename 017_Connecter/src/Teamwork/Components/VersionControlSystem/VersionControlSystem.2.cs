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
        public async Task<IEnumerable<AddNewVersionResult>> AddNewVersionAsync(
            IEnumerable<ItemNewVersionContentSourcePair> items,
            string description,
            System.Collections.Generic.IEnumerable<Status> statuses,
            string comment,
            IEnumerable<CustomVersionPreviewSource> customPreviewSource,
            IProgress<StoreFileContentProgressData> uploadProgress)
        {
            try
            {
                // An update-file-content request is made only when the user lacks the
                // AddNewVersion right but has UpdateFileContent. A user with AddNewVersion always
                // adds a real version, whatever their other rights.
                var updateFileContentRequired = !User.Rights.AddNewVersion &&
                                                User.Rights.UpdateFileContent;

                // A false answer means the user declined the permission dialog. Every item then
                // comes back Cancelled and no action is queued. The dialog can reassign item
                // owners, so it has to run before any action is built.
                if (false == await ShowUpdateFileContentWarningIfNecessaryAsync(items.Select(i => i.Item)))
                    return items.Select(i =>
                        new AddNewVersionResult(i.Item, i.ContentSource,
                            new ActionResult(AddNewVersionResultStatus.Cancelled,
                                Constants.ErrorCode.Teamwork_AddVersion_UserCancelled))).ToArray();

                // One action is built per item, and every action shares the same target, statuses,
                // comment, preview sources and progress sink. The batch returns after all of them
                // complete.
                var result = await mBatchExecutor.PrepareAndStartBatchWithCompletionAsync<AddNewVersionAction, AddNewVersionResult>(
                    items.Select(i => CreateAddNewVersionAction(
                        updateFileContentRequired
                            ? AddNewVersionTarget.UpdateFileContent
                            : AddNewVersionTarget.AddNewVersion,
                        i.ContentSource,
                        statuses,
                        comment,
                        customPreviewSource,
                        description,
                        uploadProgress)
                    ));
                return result;
            }
            catch (Exception ex)
            {
                // Any exception, whether from the dialog or from the batch, marks every requested
                // item Failed. The header joins the outer message and the inner message, if there
                // is one, with CRLF.
                return items.Select(i => new AddNewVersionResult(i.Item,
                    new ActionResult(AddNewVersionResultStatus.Failed, 
                        header: ex.Message + "\r\n" +  ((ex.InnerException !=null) ?  ex.InnerException.Message : ""),
                        errorCode: Constants.ErrorCode.Teamwork_AddVersion_Failed))).ToArray();
            }
        }

        public async Task<IEnumerable<AddNewVersionResult>> AddNewVariantAsync(
            IEnumerable<ItemNewVariantContentSourcePair> items, string description,
            IEnumerable<CustomVersionPreviewSource> customPreviewSource, IProgress<StoreFileContentProgressData> uploadProgress)
        {
            try
            {
                if (false == await ShowUpdateFileContentWarningIfNecessaryAsync(items.Select(i => i.Item)))
                    return items.Select(i =>
                        new AddNewVersionResult(i.Item, i.ContentSource,
                            new ActionResult(AddNewVersionResultStatus.Cancelled,
                                Constants.ErrorCode.Teamwork_AddVariant_UserCancelled))).ToArray();

                // This is computed after the warning dialog, which can change item owners. The
                // right itself is read from User, so the dialog does not change this value.
                var updateFileContentRequired = !User.Rights.AddNewVersion &&
                                                User.Rights.UpdateFileContent;

                // Variants carry no statuses (null) and an empty comment. Whether the variant
                // updates file content or adds a version is passed inside AddNewVariantTarget.
                var result = await mBatchExecutor.PrepareAndStartBatchWithCompletionAsync<AddNewVersionAction, AddNewVersionResult>(
                    items.Select(i => CreateAddNewVersionAction(
                        new AddNewVariantTarget(i.VariantName, updateFileContentRequired),
                        i.ContentSource,
                        null,
                        string.Empty,
                        customPreviewSource,
                        description,
                        uploadProgress)
                    ));
                return result;
            }
            catch (Exception ex)
            {
                return items.Select(i =>
                    new AddNewVersionResult(i.Item, new ActionResult(AddNewVersionResultStatus.Failed,
                        ex.Message,
                        Constants.ErrorCode.Teamwork_AddVariant_Failed))).ToArray();
            }
        }

        public async Task<IEnumerable<RollbackToVersionResult>> RollbackToVersionAsync(
            IEnumerable<ItemRollbackToRevisionData> items,
            string description,
            IProgress<StoreFileContentProgressData> uploadProgress)
        {
            try
            {
                // The rollback path reads no rights here. Any rights handling is left to
                // RollbackToVersionAction.
                if (false == await ShowUpdateFileContentWarningIfNecessaryAsync(items.Select(i => i.Item)))
                    return items.Select(i =>
                        new RollbackToVersionResult(i.Item, i.Version,
                            new ActionResult(RollbackToVersionResultStatus.Cancelled))).ToArray();

                var result = await mBatchExecutor.PrepareAndStartBatchWithCompletionAsync<RollbackToVersionAction, RollbackToVersionResult>(
                    items.Select(i => CreateRollbackAction(i.Item, i.Version, description, uploadProgress)));
                return result;
            }
            catch (Exception ex)
            {
                return items.Select(i => new RollbackToVersionResult(i.Item, i.Version,
                    new ActionResult(RollbackToVersionResultStatus.Failed, ex.Message,
                        Constants.ErrorCode.Teamwork_Rollback_Failed))).ToArray();
            }
        }

        /// <summary>
        /// This single-item revert shows no permission warning, unlike the batch revert below.
        /// </summary>
        public async Task<RevertFileContentToVersionResult> RevertFileContentToVersionAsync(IBaseItem item, IVersionDetails version)
        {
            try
            {
                var shoudlUpdateFileContent = !User.Rights.AddNewVersion &&
                                                User.Rights.UpdateFileContent;
                var action =
                    new RevertFileContentToVersionAction(mTransactionManager, mTeamworkModuleState, mWorkspaceServiceProvider, new RevertFileContentToVersionActionParams(item, version, shoudlUpdateFileContent));
                var result = await mBatchExecutor.PrepareAndStartBatchWithCompletionAsync(new[] { action });
                // One action goes in, so exactly one result is expected back.
                return result.Single();
            }
            catch (Exception ex)
            {
                return new RevertFileContentToVersionResult(item, version,
                    new ActionResult(RevertFileContentToVersionResultStatus.Failed, ex.Message,
                        Constants.ErrorCode.Teamwork_Rollback_Failed));
            }
        }

        public async Task<IEnumerable<RevertFileContentToVersionResult>> RevertFileContentToLatestVersionAsync(IEnumerable<IBaseItem> items)
        {
            try
            {
                // If the user declines, all items come back Cancelled and nothing is reverted.
                if (false == await ShowUpdateFileContentWarningIfNecessaryAsync(items))
                    return items.Select(i =>
                        new RevertFileContentToVersionResult(i,
                            new ActionResult(RevertFileContentToVersionResultStatus.Cancelled))).ToArray();

                var shoudlUpdateFileContent = !User.Rights.AddNewVersion &&
                                                User.Rights.UpdateFileContent;

                // With no explicit version given, the params take only the item. This is the
                // latest-version form of the request.
                var actions = items.Select(i => new RevertFileContentToVersionAction(mTransactionManager, mTeamworkModuleState, mWorkspaceServiceProvider, new RevertFileContentToVersionActionParams(i, shoudlUpdateFileContent)));
                var result = await mBatchExecutor.PrepareAndStartBatchWithCompletionAsync(actions);
                return result;
            }
            catch (Exception ex)
            {
                return items.Select(i => new RevertFileContentToVersionResult(i,
                    new ActionResult(RevertFileContentToVersionResultStatus.Failed, ex.Message,
                        Constants.ErrorCode.Teamwork_Rollback_Failed))).ToArray();
            }
        }

        public async Task<DownloadVersionFileContentResult> GetRevisionContentAsync(IBaseItem item, IRevisionDetails revisionDetails, CancellationToken cancellation)
        {
            try
            {
                // Only LOCAL revision content is served, as a path from the storage provider. Any
                // other content type throws, and the catch below turns that into a Failed result
                // with the exception message as detail.
                if (revisionDetails.ContentType == RevisionContentType.LOCAL)
                {
                    var filePath = mStorageProvider.GetFilePathByReferenceId(revisionDetails.ReferenceId);

                    return new DownloadVersionFileContentResult(
                        new ActionResult(DownloadVersionFileContentResultStatus.Success), filePath);
                }
                throw new NotSupportedException("Only local storage provider supported for now.");
            }
            catch (Exception ex)
            {
                return new DownloadVersionFileContentResult(new ActionResult(DownloadVersionFileContentResultStatus.Failed,
                    "Failed to copy local revision file", Constants.ErrorCode.Teamwork_DownloadRevision_InternalError, ex.Message));
            }
        }

        public async Task<CustomVersionPreviewSource> GetCustomVersionPreviewSourceAsync(FilePath customPreviewFilePath, CancellationToken cancellation)
        {
            try
            {
                var imageFilePath = await mImageFilesManager.MakeFileFromImageFileAsync(customPreviewFilePath, cancellation);

                return new CustomVersionPreviewSource(imageFilePath, customPreviewFilePath.File.Extension);
            }
            catch (Exception)
            {
                throw new ActionFailedException(ActionResultStatus.Failed, "Failed to load preview file data",
                    Constants.ErrorCode.Teamwork_LoadPreview_Custom_Failed);
            }
        }

        public async Task<GetVersionFileContentResult> GetPreviewContentBytesAsync(IBaseItem item, IRevisionPreview preview, CancellationToken cancellation)
        {
            try
            {
                var filePath = mStorageProvider.GetFilePathByReferenceId(preview.ReferenceId);

                // A missing reference path, or a path whose file no longer exists, triggers a
                // download. The file goes into a fresh unique subfolder of the preview downloads
                // directory, so concurrent downloads never share a file name.
                if (filePath == null || !mFileSystem.FileExists(filePath))
                {
                    var downloadResult = await mStorageProvider.DownloadFileAsync(mPreviewDownloadsDirectoryPath.MakeUnique().MakeFile(), preview.ReferenceId, cancellation);

                    filePath = downloadResult.FilePath;
                }

                return new GetVersionFileContentResult(
                    new ActionResult(GetVersionFileContentResultStatus.Success),
                    filePath);
            }
            catch (Exception)
            {
                return new GetVersionFileContentResult(new ActionResult(GetVersionFileContentResultStatus.Failed,
                    "Failed to load preview file", Constants.ErrorCode.Teamwork_LoadPreview_Failed));
            }
        }

        public async Task<DownloadVersionFileContentResult> GetPreviewContentAsync(IBaseItem item, IRevisionPreview preview, CancellationToken cancellation)
        {
            try
            {
                // Fast preview loading needs the provider to implement IPreviewAccessor. Other
                // providers throw NotSupportedException, which the catch reports as a generic
                // preview failure.
                var previewContent = await ((mStorageProvider as IPreviewAccessor) ??
                    throw new NotSupportedException(mStorageProvider.GetType().Name + " does not support fast load."))
                    .DownloadPreview(preview.StorageFileName, cancellation);

                if (previewContent.IsSuccess)
                {
                    // Each preview is written into its own unique temp directory, so repeated
                    // loads never overwrite an earlier file.
                    var filePath = mFileSystem.MakeUniqueTempDirectoryPath().MakeFile();
                    await mFileSystem.WriteBinaryFileContentAsync(filePath, previewContent.Data);
                    return new DownloadVersionFileContentResult(
                        new ActionResult(DownloadVersionFileContentResultStatus.Success), filePath);
                }
                // The HTTP status code from the preview response is used as the error code. This
                // exception is still caught below and reported with the generic
                // Teamwork_LoadPreview_Failed code.
                throw new ActionFailedException(ActionResultStatus.Failed, null,
                    (int)previewContent.Result.HttpResponse.StatusCode);
            }
            catch (Exception)
            {
                return new DownloadVersionFileContentResult(new ActionResult(DownloadVersionFileContentResultStatus.Failed,
                    "Failed to load preview file", Constants.ErrorCode.Teamwork_LoadPreview_Failed));
            }
        }

        public async Task<GetVersionFileContentResult> GetPreviewThumbnailContentBytesAsync(IBaseItem item, IRevisionPreview preview, CancellationToken cancellation)
        {
            try
            {
                var filePath = await DownloadPreviewThumbnailAsync(item, preview, cancellation);

                return new GetVersionFileContentResult(
                    new ActionResult(GetVersionFileContentResultStatus.Success), filePath);
            }
            catch (Exception ex)
            {
                return new GetVersionFileContentResult(new ActionResult(GetVersionFileContentResultStatus.Failed,
                    "Failed to load thumbnail file", Constants.ErrorCode.Teamwork_LoadThumbnail_Failed));
            }
        }

        public async Task<DownloadVersionFileContentResult> GetPreviewThumbnailContentAsync(IBaseItem item, IRevisionPreview preview, CancellationToken cancellation)
        {
            try
            {
                var filePath = await DownloadPreviewThumbnailAsync(item, preview, cancellation);

                return new DownloadVersionFileContentResult(
                    new ActionResult(DownloadVersionFileContentResultStatus.Success), filePath);
            }
            catch (Exception ex)
            {
                return new DownloadVersionFileContentResult(new ActionResult(DownloadVersionFileContentResultStatus.Failed,
                    "Failed to load thumbnail file", Constants.ErrorCode.Teamwork_LoadThumbnail_Failed));
            }
        }

        public async Task<ReviewVersionsResult> ReviewRevisionsAsync(IBaseItem item, IEnumerable<IRevisionDetails> revisions)
        {
            // The account is the library's first account. A null library or a library with no
            // account gives a null account.
            var account = item.Library?.GetFirstAccount();

            IEnumerable<ReviewedVersionsResult> results;

            // Local and remote items go to different overloads. Any other kind of item is
            // rejected.
            if (item is ILocalItem localItem)
            {
                results = await ReviewVersionsInDbContext(localItem, account, revisions);
            }
            else if (item is IRemoteItem remoteItem)
            {
                results = await ReviewVersionsInDbContext(remoteItem, account, revisions);
            }
            else throw new NotSupportedException(@"Filesystem items are not supported");

            // This reads as (false == AddNewVersion) == true, so Unauthorized is returned only
            // when an account exists and its AddNewVersion right is false. A null account does not
            // count as unauthorized. The review above has already run by the time this is checked.
            if (false == account?.Rights.AddNewVersion == true)
                return new ReviewVersionsResult(item, ReviewVersionsResultStatus.Unauthorized);
            // NoItems is returned only for a non-null, empty result. A null result falls through
            // and is reported as Reviewed with null results.
            if (false == results?.Any())
                return new ReviewVersionsResult(item, ReviewVersionsResultStatus.NoItems);

            return new ReviewVersionsResult(item, ReviewVersionsResultStatus.Reviewed, results);
        }
        
        public async Task RemoveFromVersionControlAsync(IEnumerable<IBaseItem> items)
        {
            // All items share one command context, and changes are saved once after the loop. An
            // exception in the loop therefore leaves every removal unsaved.
            using (var ctx = mWorkspaceServiceProvider.CreateWorkspaceCommandContext())
            {
                var versionsProvider = ctx.ItemVersionsProvider();
                foreach (var item in items)
                {
                    await versionsProvider.RemoveVersionControlAsync(item);
                }
                await ctx.SaveChangesAsync();
            }
        }

        public async Task RemoveVariantAsync(IBaseItem item, IVersionVariant variant)
        {
            using (var ctx = mWorkspaceServiceProvider.CreateWorkspaceCommandContext())
            {
                var versionsProvider = ctx.ItemVersionsProvider();
                // The file for the variant's latest revision is deleted only after the context is
                // disposed. A false return from the delete becomes an ActionFailedException.
                await versionsProvider.RemoveVariantFromItemAsync(item, variant);
            }

            if (false == await mStorageProvider.DeleteFileAsync(variant.LatestRevision.ReferenceId))
                throw new ActionFailedException();
        }

        public async Task AddCommentToVersionAsync(IBaseItem item, IVersionDetails versionDetails, string text)
        {
            using (var ctx = mWorkspaceServiceProvider.CreateWorkspaceCommandContext())
            {
                var versionsProvider = ctx.ItemVersionsProvider();
                await versionsProvider.AddCommentToVersionAsync(item, versionDetails, text);
                await ctx.SaveChangesAsync();
            }
        }

        public async Task UpdateCommentAsync(IComment comment, string text)
        {
            using (var ctx = mWorkspaceServiceProvider.CreateWorkspaceCommandContext())
            {
                // Only the concrete Comment type can be updated. Any other IComment throws before
                // anything is saved.
                await ctx.ItemVersionsProvider().UpdateCommentAsync(comment as Comment ??
                                                                    throw new NotSupportedException(
                                                                        $"Comment is {comment.GetType().Name}. Only versioncontrol.{nameof(Comment)} supported."),
                    text);
                await ctx.SaveChangesAsync();
            }
        }

        public async Task AddStatusToVersionAsync(IBaseItem item, IVersionDetails version, Status status)
        {
            using (var ctx = mWorkspaceServiceProvider.CreateWorkspaceCommandContext())
            {
                await ctx.ItemVersionsProvider().AddStatustoVersionAsync(item, version, status);
                await ctx.SaveChangesAsync();
            }
        }

        public async Task UpdateStatusesAsync(IBaseItem item, IVersionDetails version, IEnumerable<Status> statuses, string commentText)
        {
            using (var ctx = mWorkspaceServiceProvider.CreateWorkspaceCommandContext())
            {
                await ctx.ItemVersionsProvider().UpdateStatusesAsync(item, version, statuses, commentText);
                await ctx.SaveChangesAsync();
            }
        }

        public async Task<IEnumerable<VersionActivity>> GetActivityHistoryAsync(IVersionDetails version)
        {
            // The presence of any remote history entry decides the path. Remote history needs user
            // info fetched for revision authors, reviewers and transfer authors. Purely local
            // history is built without any API call.
            var remoteItemsArePresent = version.Histories.OfType<Connecter.Model.RevisionHistory.Remote.Remote>().Any();
            if (remoteItemsArePresent)
            {
                var revisions = version.Revisions.Select(r => r as Revision);
                var reviewerIds = version.Histories.OfType<Connecter.Model.RevisionHistory.Remote.RemoteForReviewer>()
                    .Select(h => h.AuthorID).ToArray();
                var transferIds = version.Histories.OfType<Connecter.Model.RevisionHistory.Remote.RemoteTransfer>()
                    .Select(h => h.AuthorID).ToArray();
                // Duplicate IDs are not removed, so one user can appear several times in the
                // request.
                var userIDs = revisions.Select(r => r.AutorID).Concat(reviewerIds).Concat(transferIds).ToArray();

                var userInfos = await mConnecterAppApi.GetUsersWithIDs(userIDs);

                return version.GetActivityHistory(userInfos);
            }
            return AbstractBaseItem.GetActivityHistory(version);
        }

        public async Task<ValidateForNewVersionResult> ValidateForNewVersionAsync(ItemNewVersionContentSourcePair item, CancellationToken cancellation)
        {
            var filePath = item.ContentSource.FilePath;

            try
            {
                // The file is locked and opened for reading, then released at once. This only
                // proves that the file can be read. UnauthorizedAccessException maps to
                // ReadAccessDenied, and every other failure is reported as NotFound.
                using (await mFileSystem.LockFileIOAsync(filePath))
                using (await mFileSystem.GetFileStreamForReadingAsync(filePath)) { }
            }
            catch (UnauthorizedAccessException) { return new ValidateForNewVersionResult(item.ContentSource, ValidateForNewVersionResultStatus.ReadAccessDenied); }
            catch (Exception) { return new ValidateForNewVersionResult(item.ContentSource, ValidateForNewVersionResultStatus.NotFound); }

            return new ValidateForNewVersionResult(item.ContentSource);
        }

        public Task RemoveFinishedActionsAsync()
        {
            return mBatchExecutor.RemoveFinishedActionsAsync();
        }

        private void InitializeStorageProvider(Guid versionControlGuid, WorkspaceDataStoreInfo storageProviderInfo)
        {
            // Every provider gets a path provider prefixed with this version control's Guid, so
            // stored files from different version controls do not collide.
            var pathProvider = new WithVersionControlPrefixStoragePathProvider(mStorageSchema, versionControlGuid);

            // A store type not listed here leaves mStorageProvider as it was. Hosted providers
            // cast ActiveWorkspace to IHostedTeamworkWorkspace, and that cast throws if the
            // workspace is not hosted.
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
                case WorkspaceDataStoreType.InLocalFolder:
                    mStorageProvider = new InFolderStorageProvider(mFileSystem, pathProvider, storageProviderInfo.LocalDirectoryPath);
                    return;
                case WorkspaceDataStoreType.GoogleObjectStorage:
                    mStorageProvider = new GoogleObjectStorageStorageProvider(mConnecterAppApi, pathProvider, (IHostedTeamworkWorkspace)mTeamworkModuleState.ActiveWorkspace, storageProviderInfo.GoogleObjectStorageData);
                    return;
                case WorkspaceDataStoreType.AzureBlobStorage:
                    mStorageProvider = new AzureBlobStoreStorageProvider(mConnecterAppApi, pathProvider, (IHostedTeamworkWorkspace)mTeamworkModuleState.ActiveWorkspace, storageProviderInfo.AzureBlobStorageData);
                    return;
                case WorkspaceDataStoreType.AmazonS3:
                    mStorageProvider = new AmazonS3StorageProvider(mConnecterAppApi, pathProvider, (IHostedTeamworkWorkspace)mTeamworkModuleState.ActiveWorkspace, storageProviderInfo.AWSStorageData);
                    return;
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it, and all errors are swallowed. The new
        /// directory is created first so the copy has a target. The old directory is deleted only
        /// after the copy succeeds.
        /// </summary>
        private async void UpdateDirectoryPath(DirectoryPath newDirectoryPath)
        {
            try
            {
                await mFileSystem.MkDirAsync(newDirectoryPath);

                var oldDirectoryPath = mPreviewDownloadsDirectoryPath;
                await mFileSystem.CopyDirectoryContentAsync(oldDirectoryPath, newDirectoryPath);
                mFileSystem.DeleteDirectory(oldDirectoryPath, false, false);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Returns true when the operation may proceed. When the AlwaysShowPermissionDenied setting
        /// is off, it proceeds without asking.
        /// </summary>
        private async Task<bool> ShowUpdateFileContentWarningIfNecessaryAsync(IEnumerable<IBaseItem> items)
        {
            if (false == User.SettingsAndPermissions.User.VersionControlSettings.AlwaysShowPermissionDenied)
                return true;

            var localUser = (LocalTeamworkWorkspaceUser)User;

            // Items are split by whether their first reference teamwork account belongs to the
            // local user. An item with no such account counts as someone else's.
            var missingRightsItems =
                items.Select(i => (Item: i,
                                        Account: i.GetPersonalResourceAccounts().OfType<ReferenceTeamworkWorkspaceAccount>().FirstOrDefault()))
                                    .GroupBy(t => t.Account?.IsUser(localUser) == true, (key, group) => (IsMine: key, Items: group.Select(t => t.Item)));

            // SingleOrDefault on an absent group yields a default tuple with null Items, which is
            // why the checks below use ?.
            var linkedToTeamworkAccountItems = missingRightsItems.SingleOrDefault(t => t.IsMine).Items;
            var someoneElseItems = missingRightsItems.Where(t => !t.IsMine)?.SelectMany(t => t.Items);

            // No dialog is needed when none of the items are the user's own or when the user
            // already holds UpdateFileContent.
            if (!(linkedToTeamworkAccountItems?.Any() == true) || User.Rights.UpdateFileContent)
                return true;

            var bridgedItemNames = linkedToTeamworkAccountItems.Select(t => t.File.Name).ToArray();
            var bridgedItemNamesString = string.Join(", ", bridgedItemNames);

            const ColoredButtonType positiveAction = ColoredButtonType.Orange, negativeAction = ColoredButtonType.Green;
            // A yes/no dialog is shown only when every item belongs to the user. Mixed ownership
            // gets a three-choice dialog.
            var isYesNoDialog = !(someoneElseItems?.Any() == true);

            var permissionDeniedMessage = Resources.VersionControlWindows_AddVersion_Permission_Not_enough_rights_update_file_content_single;

            if (!isYesNoDialog)
            {
                var otherItemNames = someoneElseItems.Select(t => t.File.Name).ToArray();
                // The message depends on the counts. For example, 1 own item and 3 foreign items
                // selects the multiple text with 3, the joined own names and the first own name.
                if (linkedToTeamworkAccountItems.Count() == 1 && someoneElseItems.Count() == 1)
                    permissionDeniedMessage = string.Format(Resources.VersionControlWindows_AddVersion_Permission_Not_permitted_update_file_content_single, otherItemNames[0], bridgedItemNames[0]);
                else
                    if (linkedToTeamworkAccountItems.Count() == 1 && someoneElseItems.Count() > 1)
                    permissionDeniedMessage = string.Format(Resources.VersionControlWindows_AddVersion_Permission_Not_permitted_update_file_content_multiple, otherItemNames.Length, bridgedItemNamesString, bridgedItemNames[0]);
                else
                        if (linkedToTeamworkAccountItems.Count() > 1 && someoneElseItems.Count() == 1)
                    permissionDeniedMessage = string.Format(Resources.VersionControlWindows_AddVersion_Permission_Not_permitted_update_file_content_multiple_double, otherItemNames[0], bridgedItemNames.Length, bridgedItemNamesString);
                else
                    permissionDeniedMessage = string.Format(Resources.VersionControlWindows_AddVersion_Permission_Not_permitted_update_file_content_multiple_2, otherItemNames.Length, bridgedItemNames.Length);
            }
            else
            {
                if (linkedToTeamworkAccountItems.Count() > 1)
                    permissionDeniedMessage = string.Format(Resources.VersionControlWindows_AddVersion_Permission_Not_enough_rights_update_file_content_multiple, bridgedItemNames.Length, bridgedItemNames[0]);
            }

            var uiService = mConnecterAppApi.UiService;
            var content = new Connecter.UI.InfoDialogArgs(Resources.VersionControlWindows_AddVersion_Permission_Not_enough_rights_Title, permissionDeniedMessage)
            {
                AllowHideDialogAfterClosing = true,
                IsNotificationClosed = () => User.SettingsAndPermissions.User.VersionControlSettings.AlwaysShowPermissionDenied,
                OnNotificationClose = v => User.SettingsAndPermissions.User.VersionControlSettings.AlwaysShowPermissionDenied = v
            };

            // Each call seeds only one kind of answer (YesNo or ThreeChoices), and the later
            // checks read only the field that the dialog filled in.
            var result = isYesNoDialog
                ? await uiService.AskQuestionDialogService.ShowAsync(content, response => response.YesNoResult = (true, false))
                : await uiService.AskQuestionDialogService.ShowAsync(content, response => response.ThreeChoicesResult = default);

            // Answering No in the yes/no dialog leads to a second, three-choice prompt offering to
            // use the user's own folder.
            if (isYesNoDialog && result.YesNoResult?.Response == false)
            {
                result =
                    await uiService.AskQuestionDialogService.ShowAsync(
                        new Connecter.UI.InfoDialogArgs(Resources.VersionControlWindows_AddVersion_Use_your_folder_title, Resources.VersionControlWindows_AddVersion_Use_your_folder)
                        { AllowHideDialogAfterClosing = true, IsNotificationClosed = () => false },
                        response => response.ThreeChoicesResult = default);
            }

            // Only a true three-choice answer lets the operation continue. Each of the user's
            // items is then reassigned to the local user, and remote items lose their teamwork
            // workspace link.
            if (result.ThreeChoicesResult?.Response == true) // yes/use my folder
            {
                foreach (var item in linkedToTeamworkAccountItems)
                {
                    await mItemsManager.ChangeItemOwner(item, localUser.ToLocalUserID());

                    if (item.DataStorageOptions.Type == DataStoreType.Remote)
                    {
                        ((RemoteItem)item).TeamworkWorkspaceGuid = null;
                    }
                }
                return true;
            }

            return false;
        }

        private AddNewVersionAction CreateAddNewVersionAction(AddNewVersionTarget target, AddNewVersionContentSource contentSource, IEnumerable<Status> statuses, string comment, IEnumerable<CustomVersionPreviewSource> customPreviewSource, string description, IProgress<StoreFileContentProgressData> uploadProgress)
        {
            // The publisher is the current user, captured when the action is created.
            var versionPublisher = new VersionPublisher(User.Guid, User.Name);
            var actionParams = new AddNewVersionActionParams(
                target,
                description,
                statuses,
                customPreviewSource, comment,
                versionPublisher,
                contentSource,
                uploadProgress);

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

            return new RollbackToVersionAction(mTransactionManager, mWorkspaceServiceProvider, actionParams);
        }
        
        /// <summary>
        /// This is async void and is driven by workspace events. The provider is copied to a local
        /// first, so a later reassignment of mStorageProvider does not switch providers mid-run.
        /// </summary>
        private async void RemoveStoredDataForDeletedAssets(IEnumerable<WorkspaceEventData> eventDataList)
        {
            if (!(eventDataList?.Any() == true))
                return;

            var eventsToProcess = eventDataList.OfType<ItemsRemovedWorkspaceEvent>().ToArray();

            if (!eventsToProcess.Any())
                return;

            var storageProvider = mStorageProvider;
            if (storageProvider == null)
                return;

            await RemoveStoredContentAsync(storageProvider, eventsToProcess);
        }

        private void RaiseIsEnabledChanged()
        {
            // The delegate is copied first so that a concurrent unsubscribe cannot null it between
            // the check and the invoke.
            var isEnabledChanged = IsEnabledChanged;
            if (isEnabledChanged != null)
                isEnabledChanged.Invoke(this, EventArgs.Empty);
        }

        private void OnAppIsShuttingDownMessageHandler()
        {
            try
            {
                // Temporary previews are removed at shutdown. Failures are ignored so they cannot
                // block the shutdown.
                mFileSystem.DeleteDirectory(mPreviewDownloadsDirectoryPath, false, false);
            }
            catch (Exception)
            { }
        }

        private void OnCataloguedItemsLoadedEventHandler(CataloguedItemsLoaded message)
        {
            try
            {
                // All version details are loaded in one query and grouped by item ID. Items
                // without versions are skipped.
                var itemVersions = mWorkspaceServiceProvider.StartWorkspaceQuery(ctx => ctx.ItemVersionsProvider().GetAllVersionDetails()).ToDictionaryOfList(r => r.ItemID);

                // The workspace event handler and the content restore start only when at least one
                // version exists. The restore action is not awaited.
                if (itemVersions.Any())
                {
                    foreach (var item in message.Items)
                        if (itemVersions.TryGetValue(item.ID, out var versionDetails))
                            item.LoadVersions(versionDetails);


                    MessageBus.RegisterEventHandler<WorkspaceEventsReceivedDomainEvent>(OnWorkspaceEventReceivedDomainEventHandler);

                    var action = new RestoreStoredContentAction(mFileSystem, mStorageProvider, mTeamworkModuleState,
                        new RestoreStoredContentActionParams(message.Items));
                    action.ExecuteAsync();
                }
            }
            catch (Exception ex)
            {
                // The error is logged on the thread pool so the handler does not wait on logging.
                Task.Run(() => Log.Error(ex, "Error while loading versions for catalogued items"));
            }
        }

        private void OnWorkspaceEventReceivedDomainEventHandler(WorkspaceEventsReceivedDomainEvent evnt)
        {
            RemoveStoredDataForDeletedAssets(evnt.EventDataList);
        }

        private void OnBatchExecutorActionStartedEventHandler(object sender, SingleValueEventArgs<IVersionControlItemAction> e)
        {
            var actionStarted = ActionStarted;
            if (actionStarted != null)
                actionStarted.Invoke(this, e);
        }
    }
}
