/*
 * Builds version-control actions for adding variant versions, rolling back, reverting local file
 * content and downloading a revision, then runs them through the shared batch executor. The
 * rollback and revert paths first ask the user to confirm through a dialog. When the user
 * declines, they return one Cancelled result per item and run no action. Add-variant, rollback and
 * latest-version revert map each input item to its own action and submit them together as one
 * batch. The methods share the file system, storage provider and batch executor fields.
 */
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal partial class VersionControlSystem : IVersionControlSystem, IActionsWithExuctionStatusManager<IVersionControlItemAction>, IActionsWithExuctionStatusManager
    {
        public async Task<IEnumerable<AddNewVersionResult>> AddNewVariantAsync(
            IEnumerable<ItemNewVariantContentSourcePair> items,
            string description,
            IEnumerable<CustomVersionPreviewSource> customPreviewSource,
            IProgress<StoreFileContentProgressData> uploadProgress)
        {
            // Each pair becomes an action aimed at its own stated version, with no statuses and an
            // empty comment. The shared description, preview source and progress reporter go to
            // every action.
            var addNewVersionActions = items
                .Select(
                    i => CreateAddNewVersionAction(
                            AddNewVersionTarget.ForVersion(i.Item, i.Version),
                            i.ContentSource,
                            Enumerable.Empty<Status>(),
                            comment: string.Empty,
                            customPreviewSource: customPreviewSource,
                            description: description,
                            uploadProgress: uploadProgress));

            // Materializing the sequence here calls CreateAddNewVersionAction for every item
            // before the batch is submitted.
            var addNewVersionActionsArray = addNewVersionActions.ToArray();

            return await mBatchExecutor.ExecuteAsync<AddNewVersionResult>(addNewVersionActionsArray).ConfigureAwait(false);
        }

        public async Task<IEnumerable<RollbackToVersionResult>> RollbackToVersionAsync(
            IEnumerable<ItemRollbackToRevisionData> items, 
            string description,
            IProgress<StoreFileContentProgressData> uploadProgress)
        {
            var confirmationResult = await mMessageDialog
                .ShowQuestionWithWarningAsync(
                    "Rolling back to a previous version will add its content as a new (the newest) version.\nThis won’t undo or remove any existing versions.",
                    "Rollback",
                    "Cancel")
                .ConfigureAwait(false);

            // Any user choice other than Yes takes the cancel branch.
            if (confirmationResult.UserChoice == MessageDialogUserChoice.Yes)
            {
                var rollbackActions = items
                    .Select(i => CreateRollbackAction(i.Item, i.Version, description, uploadProgress))
                    .ToArray();

                return await mBatchExecutor
                    .ExecuteAsync<RollbackToVersionResult>(rollbackActions)
                    .ConfigureAwait(false);
            }
            else
            {
                // Cancelled results mirror the input one-for-one and in order, so declining for
                // three items yields three Cancelled results.
                return items
                    .Select(i => RollbackToVersionResult.Cancelled())
                    .ToArray();
            }
        }

        /// <summary>
        /// This is an explicit interface member, so it is reachable only through
        /// IVersionControlSystem. The action type used for the latest-version revert is given the
        /// caller's chosen version here.
        /// </summary>
        async Task<RevertFileContentToVersionResult> IVersionControlSystem.RevertFileContentToVersionAsync(
            IBaseItem item,
            IVersionDetails version)
        {
            // The warning helper accepts a sequence, so the single item is wrapped in a
            // one-element array.
            var isContinue = await ShowUpdateToLatestVersionWarningAsync(new IBaseItem[] { item }).ConfigureAwait(false);

            if (isContinue)
            {
                var action = new UpdateFileContentToLatestVersionAction(
                    mFileSystem,
                    mStorageProvider,
                    new UpdateFileContentToLatestVersionActionParams(item, version));

                return await mBatchExecutor
                    .ExecuteAsync<RevertFileContentToVersionResult>(action)
                    .ConfigureAwait(false);
            }
            else
            {
                return RevertFileContentToVersionResult.Cancelled(item.Guid);
            }
        }

        async Task<IEnumerable<RevertFileContentToVersionResult>> IVersionControlSystem.RevertFileContentToLatestVersionAsync(IEnumerable<IBaseItem> items)
        {
            var isContinue = await ShowUpdateToLatestVersionWarningAsync(items).ConfigureAwait(false);

            if (isContinue)
            {
                var itemActionPairs = new List<VersionControlItemAction>();

                // Each item targets its own last version as returned by GetLastVersion, so items
                // in one batch can point at different version numbers.
                foreach (var item in items)
                {
                    var action = new UpdateFileContentToLatestVersionAction(
                        mFileSystem,
                        mStorageProvider,
                        new UpdateFileContentToLatestVersionActionParams(item, item.GetLastVersion()));

                    itemActionPairs.Add(action);
                }

                // With empty input no actions are built, the executor is skipped, and control
                // reaches the return below.
                if (itemActionPairs.Any())
                {
                    return await mBatchExecutor
                        .ExecuteAsync<RevertFileContentToVersionResult>(itemActionPairs)
                        .ConfigureAwait(false);
                }
            }

            // This return is reached when the user declines or when the input is empty; an empty
            // input gives an empty array.
            return items
                .Select(i => RevertFileContentToVersionResult.Cancelled(i.Guid))
                .ToArray();
        }

        public async Task<DownloadVersionFileContentResult> GetRevisionContentAsync(
            IBaseItem item,
            IRevisionDetails revisionDetails,
            System.Threading.CancellationToken cancellation)
        {
            // No download path can be built without a configured directory, so a dedicated result
            // is returned instead.
            if (VersionDownloadsDirectoryPath.IsNullOrEmpty())
            {
                return DownloadVersionFileContentResult.VersionDownloadsDirectoryNotSet();
            }

            var downloadPath = ItemDownloadLocationProvider.GetDownloadFilePath(VersionDownloadsDirectoryPath, item, revisionDetails);
            var params_ = new DownloadFileContentForVersionActionParams(item, revisionDetails, downloadPath);
            var action = new GetRevisionContentAction(mFileSystem, mStorageProvider, mBatchExecutor, params_);

            // This action runs itself directly rather than being submitted to the batch executor;
            // the executor is handed to its constructor instead.
            return await action.ExecuteAsync().ConfigureAwait(false);
        }
    }
}
