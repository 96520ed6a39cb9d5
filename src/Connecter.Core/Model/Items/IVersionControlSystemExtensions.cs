using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    /// <summary>
    /// Extensions for common members of <see cref="IVersionControlSystem"/>.
    /// </summary>
    public static class IVersionControlSystemExtensions
    {
        /// <summary>
        /// Returns true when the provided <paramref name="vcs"/> does have any permissions
        /// that can be done with it.
        /// </summary>
        /// <param name="vcs"></param>
        /// <returns></returns>
        /// <remarks>
        /// Every version control action except none is checked, then the permissions
        /// to comment and to change workflows status.
        /// If none of these are true, this method returs false.
        /// </remarks>
        public static bool HasAnyPermissions(this IVersionControlSystem vcs)
        {
            // Enum.GetValues is read at run time, so any action type added to
            // VersionControlActionType later is checked here without changing this method.
            foreach (var action in (VersionControlActionType[])Enum.GetValues(typeof(VersionControlActionType)))
            {
                // None stands for no action and is never a grantable permission, so it is skipped
                // rather than asked for.
                if (action == VersionControlActionType.None)
                    continue;

                // This stops at the first granted action, so later actions, comment and workflow
                // checks are not run once any permission is found.
                if (vcs.HasPermissionsForAction(action))
                    return true;
            }

            // Commenting and workflow status changes are not VersionControlActionType values, so
            // they are checked separately after the action loop.
            if (vcs.HasPermissionsToComment())
                return true;

            if (vcs.HasPermissionsToChangeWorkflowsStatuses())
                return true;

            // False is reached only when no action other than None, no commenting and no workflow
            // status change is permitted.
            return false;
        }

        /// <summary>
        /// Returns true when the <paramref name="vcs"/> provides permissions
        /// to comment or to change workflows statuses.
        /// </summary>
        /// <param name="vcs"></param>
        /// <returns></returns>
        public static bool HasPermissionsForWorkflowsOrComments(this IVersionControlSystem vcs)
        {
            // This uses short-circuit OR, so the workflow check runs only when commenting is not
            // permitted.
            return vcs.HasPermissionsToComment() || vcs.HasPermissionsToChangeWorkflowsStatuses();
        }

        /// <summary>
        /// Returns true when the provided <see cref="IVersionControlSystem"/> has permissions to add new version;
        /// false otherwise.
        /// </summary>
        /// <param name="vcs"></param>
        /// <returns></returns>
        public static bool HasPermissionsToAddVersions(this IVersionControlSystem vcs)
        {
            return vcs.HasPermissionsForAction(VersionControlActionType.AddNewVersion);
        }

        /// <summary>
        /// Returns true when the provided <see cref="IVersionControlSystem"/> has permissions to add new variant;
        /// false otherwise.
        /// </summary>
        /// <param name="vcs"></param>
        /// <returns></returns>
        public static bool HasPermissionsToAddVariants(this IVersionControlSystem vcs)
        {
            return vcs.HasPermissionsForAction(VersionControlActionType.AddNewVariant);
        }

        /// <summary>
        /// Returns true when the provided <see cref="IVersionControlSystem"/> has permissions to remove the provided
        /// <see cref="IBaseItem"/> from version control; false otherwise.
        /// </summary>
        /// <param name="vcs"></param>
        /// <returns></returns>
        public static bool HasPermissionsToRemoveFromVersionControl(this IVersionControlSystem vcs)
        {
            return vcs.HasPermissionsForAction(VersionControlActionType.RemoveFromVersionControl);
        }

        /// <summary>
        /// Returns true when the provided <see cref="IVersionControlSystem"/> has permissions to remove variant from
        /// version control; false otherwise.
        /// </summary>
        /// <param name="vcs"></param>
        /// <returns></returns>
        public static bool HasPermissionsToRemoveVariant(this IVersionControlSystem vcs)
        {
            return vcs.HasPermissionsForAction(VersionControlActionType.AddNewVariant);
        }

        /// <summary>
        /// Returns true when the provided <see cref="IVersionControlSystem"/> has permissions to update file content
        /// to the latest version. Returns false otherwise.
        /// </summary>
        /// <param name="vcs"></param>
        /// <returns></returns>
        public static bool HasPermissionsToUpdateToLatetsVersion(this IVersionControlSystem vcs)
        {
            return vcs.HasPermissionsForAction(VersionControlActionType.UpdateFileContentToVersion);
        }

        /// <summary>
        /// Returns value indicating whether <see cref="IVersionControlSystem"/> has permissions to download version
        /// for review.
        /// </summary>
        /// <param name="vcs"></param>
        /// <returns></returns>
        public static bool HasPermissionsToDownloadVersionForReview(this IVersionControlSystem vcs)
        {
            return vcs.HasPermissionsForAction(VersionControlActionType.DownloadVersionForReview);
        }

        /// <summary>
        /// Returns value indicating whether <see cref="IVersionControlSystem"/> has permissions to download variant
        /// for review.
        /// </summary>
        /// <param name="vcs"></param>
        /// <returns></returns>
        public static bool HasPermissionsToDownloadVariantForReview(this IVersionControlSystem vcs)
        {
            return vcs.HasPermissionsForAction(VersionControlActionType.DownloadVariantForReview);
        }

        /// <summary>
        /// Returns value indicateing whether <see cref="IVersionControlSystem"/> has permissions to rollback to an older version.
        /// </summary>
        /// <param name="vcs"></param>
        /// <returns></returns>
        public static bool HasPermissionsToRollbackToVersion(this IVersionControlSystem vcs)
        {
            return vcs.HasPermissionsForAction(VersionControlActionType.RollbackToVersion);
        }

        /// <summary>
        /// Returns true when the preview content stream can be retrieved for the provided <paramref name="item"/>;
        /// provided <paramref name="item"/> should not be null.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static Task<bool> IsContentForVersionAvailablAsync(
            this IVersionControlSystem vcs,
            IBaseItem item,
            IVersionDetails version)
        {
            // CancellationToken.None means the check runs to completion and cannot be cancelled
            // from here.
            return vcs.IsContentForVersionAvailablAsync(item, version, CancellationToken.None);
        }

        /// <summary>
        /// Returns the <see cref="VersionControlActionType"/> is action is running for the provided <paramref name="item"/>.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static Task<VersionControlActionType> GetRunningActionTypeForItemAsync(this IVersionControlSystem vcs, IBaseItem item)
        {
            // This cannot be cancelled. The result is VersionControlActionType.None when no action
            // is running, going by how None is treated elsewhere in this class.
            return vcs.GetRunningActionTypeForItemAsync(item, CancellationToken.None);
        }

        /// <summary>
        /// Returns true when any of a version control actions is running or pending for the provided <paramref name="item"/>.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static Task<bool> HasRunningOrPendingActionsForItemAsync(
            this IVersionControlSystem vcs,
            IBaseItem item)
        {
            // The request cannot be cancelled, so a slow backend blocks the returned task until it
            // answers.
            return vcs.HasRunningOrPendingActionsForItemAsync(item, CancellationToken.None);
        }

        /// <summary>
        /// Returns true when this VCS supports preview for for the file at the provided <paramref name="filePath"/>;
        /// false otherwise.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        /// <remarks>
        /// File could be supported, but from the specific size of the file.
        /// Use <see cref="GetMaxPreviewFileSize(IVersionControlSystem, FilePath)"/> to get max file size.
        /// </remarks>
        public static bool SupportForPreview(this IVersionControlSystem vcs, FilePath filePath)
        {
            // Preview support depends only on the file extension, not on the path or the file
            // size. The size limit is checked separately through GetMaxPreviewFileSize.
            return vcs.SupportForPreview(filePath.FileExtension);
        }

        /// <summary>
        /// Returns true when a preview for file with provided <paramref name="format"/> is supported by the
        /// <see cref="IVersionControlSystem"/>.
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public static bool SupportForPreview(this IVersionControlSystem vcs, FileExtension format)
        {
            // This is a plain membership test, so the match depends on how FileExtension defines
            // equality, for example whether case is ignored.
            return vcs.SupportedPreviewExtensions.Contains(format);
        }

        /// <summary>
        /// Returns the maximum size for file that could be used to generate a preview
        /// for the provided <see cref="FilePath"/>.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static long GetMaxPreviewFileSize(this IVersionControlSystem vcs, FilePath filePath)
        {
            // The limit is looked up by extension, so two files with the same extension always
            // share the same maximum size.
            return vcs.GetMaxPreviewFileSize(filePath.FileExtension);
        }

        /// <summary>
        /// Gets the data for revision content.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="revision"></param>
        /// <returns></returns>
        public static Task<DownloadVersionFileContentResult> GetRevisionContentAsync(
            this IVersionControlSystem vcs,
            IBaseItem item,
            IRevisionDetails revision)
        {
            // There is no cancellation here; the download of revision content cannot be stopped
            // through this overload.
            return vcs.GetRevisionContentAsync(item, revision, CancellationToken.None);
        }

        /// <summary>
        /// Sets the <see cref="IRevisionDetails"/> as actively reviewed version of <see cref="IBaseItem"/>.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="revision"></param>
        /// <returns></returns>
        public static Task<ReviewVersionsResult> ReviewRevisionAsync(
            this IVersionControlSystem vcs,
            IBaseItem item,
            IRevisionDetails revision)
        {
            // A single revision is sent as a one-element array to the batch review call. The batch
            // result comes back unchanged, not narrowed to one item.
            return vcs.ReviewRevisionsAsync(item, new[] { revision });
        }


        /// <summary>
        /// Get details for all <see cref="IVersionDetails"/> and/or <see cref="IVariantDetails"/> that versioned
        /// <see cref="IBaseItem"/> contains.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static Task<IEnumerable<IItemVersion>> GetVersionsForItemAsync(
            this IVersionControlSystem vcs,
            IBaseItem item)
        {
            // The query runs without cancellation, and the underlying call's result is returned as
            // it is.
            return vcs.GetVersionsForItemAsync(item, CancellationToken.None);
        }



        /// <summary>
        /// Gets <see cref="CustomVersionPreviewSource"/> for the provided <paramref name="customPreviewFilePath"/>.
        /// </summary>
        /// <param name="customPreviewFilePath"></param>
        /// <returns></returns>
        public static Task<CustomVersionPreviewSource> GetCustomVersionPreviewSourceAsync(
            this IVersionControlSystem vcs,
            FilePath customPreviewFilePath)
        {
            // The preview source is built from the file path without any way to cancel.
            return vcs.GetCustomVersionPreviewSourceAsync(customPreviewFilePath, CancellationToken.None);
        }


        /// <summary>
        /// Uses the default options and no cancellation. The three overloads below fill in
        /// whichever of the two arguments is missing.
        /// </summary>
        public static Task<FileContentStatusResult> GetFileContentStatusForItemAsync(
            this IVersionControlSystem vcs,
            IBaseItem item)
        {
            // GetFileContentStatusOptions.None asks for the default status lookup, with no
            // optional behaviour turned on.
            return vcs.GetFileContentStatusForItemAsync(item, GetFileContentStatusOptions.None, CancellationToken.None);
        }

        /// <summary>
        /// The caller picks the options, but the request cannot be cancelled.
        /// </summary>
        public static Task<FileContentStatusResult> GetFileContentStatusForItemAsync(
            this IVersionControlSystem vcs,
            IBaseItem item,
            GetFileContentStatusOptions options)
        {
            return vcs.GetFileContentStatusForItemAsync(item, options, CancellationToken.None);
        }

        /// <summary>
        /// The caller can cancel the request, and the default options are used.
        /// </summary>
        public static Task<FileContentStatusResult> GetFileContentStatusForItemAsync(
            this IVersionControlSystem vcs,
            IBaseItem item,
            CancellationToken cancellation)
        {
            return vcs.GetFileContentStatusForItemAsync(item, GetFileContentStatusOptions.None, cancellation);
        }

        /// <summary>
        /// Validates item for new version.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static Task<ValidateForNewVersionResult> ValidateForNewVersionAsync(
            this IVersionControlSystem vcs,
            ItemNewVersionContentSourcePair item)
        {
            // Validation runs without cancellation and checks only the single item pair passed in.
            return vcs.ValidateForNewVersionAsync(item, CancellationToken.None);
        }
        
        /// <summary>
        /// Creates new version from the provided <paramref name="item"/>.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public static Task<AddNewVersionResult> AddNewVersionAsync(
           this IVersionControlSystem vcs,
           ItemNewVersionContentSourcePair item,
           string description,
           IEnumerable<Status> statuses,
           string comment,
           IEnumerable<CustomVersionPreviewSource> customPreviewSource)
        {
            // The handler does nothing, so upload progress is dropped. Progress<T> captures the
            // current SynchronizationContext when it is built, so a UI-thread caller still posts
            // each report to the dispatcher, where it is discarded.
            var uploadProgress = new Progress<StoreFileContentProgressData>((d) => { });
            return vcs.AddNewVersionAsync(
                item,
                description,
                statuses,
                comment,
                customPreviewSource,
                uploadProgress);
        }

        /// <summary>
        /// Creates new version from the provided <paramref name="item"/>.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="description"></param>
        /// <param name="uploadProgress"></param>
        /// <returns></returns>
        public static async Task<AddNewVersionResult> AddNewVersionAsync(
            this IVersionControlSystem vcs,
            ItemNewVersionContentSourcePair item,
            string description,
            IEnumerable<Status> statuses,
            string comment,
            IEnumerable<CustomVersionPreviewSource> customPreviewSource,
            IProgress<StoreFileContentProgressData> uploadProgress)
        {
            // The await is needed because the single result has to be taken out of the returned
            // sequence. ConfigureAwait(false) lets the continuation run off the captured WPF
            // context, so nothing after the await here may touch UI objects.
            var result = await vcs.AddNewVersionAsync(
                new[] { item },
                description,
                statuses,
                comment,
                customPreviewSource,
                uploadProgress).ConfigureAwait(false);

            // The collection overload gets exactly one item, so First takes the result for that
            // item; it throws InvalidOperationException if the underlying call returns an empty
            // sequence.
            return result.First();
        }


        /// <summary>
        /// Starts creation of new versions for the all items in the <paramref name="items"/> collection.
        /// </summary>
        public static Task<IEnumerable<AddNewVersionResult>> AddNewVersionAsync(
            this IVersionControlSystem vcs,
            IEnumerable<ItemNewVersionContentSourcePair> items,
            string description,
            IEnumerable<Status> statuses,
            string comment,
            IEnumerable<CustomVersionPreviewSource> customPreviewSource)
        {
            // The progress sink ignores every report, so callers of this overload get no upload
            // feedback. Use the overload that takes an IProgress to observe the upload.
            var uploadProgress = new Progress<StoreFileContentProgressData>((d) => { });

            return vcs.AddNewVersionAsync(
                items,
                description,
                statuses,
                comment,
                customPreviewSource,
                uploadProgress);
        }

        /// <summary>
        /// Creates new variant from the provided <paramref name="item"/>.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="description"></param>
        /// <param name="customPreviewSource"></param>
        /// <param name="uploadProgress"></param>
        /// <returns></returns>
        public static async Task<AddNewVersionResult> AddNewVariantAsync(
            this IVersionControlSystem vcs,
            ItemNewVariantContentSourcePair item,
            string description,
            IEnumerable<CustomVersionPreviewSource> customPreviewSource,
            IProgress<StoreFileContentProgressData> uploadProgress)
        {
            // The item is wrapped in a one-element array so that this single-item overload goes
            // through the collection overload. ConfigureAwait(false) lets the continuation run on
            // a pool thread rather than on the WPF context.
            var result = await vcs.AddNewVariantAsync(
                new[] { item },
                description,
                customPreviewSource,
                uploadProgress).ConfigureAwait(false);

            // One item was passed in, so the first result belongs to it; an empty result sequence
            // makes First throw instead of returning null.
            return result.First();
        }

        /// <summary>
        /// Creates new variant from the provided <paramref name="item"/>.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="description"></param>
        /// <param name="customPreviewSource"></param>
        /// <returns></returns>
        public static Task<AddNewVersionResult> AddNewVariantAsync(
            this IVersionControlSystem vcs,
            ItemNewVariantContentSourcePair item,
            string description,
            IEnumerable<CustomVersionPreviewSource> customPreviewSource)
        {
            // The empty handler discards upload reports. The call is then passed to the overload
            // that takes progress, which wraps the item in a one-element collection.
            var uploadProgress = new Progress<StoreFileContentProgressData>((d) => { });
            return vcs.AddNewVariantAsync(item, description, customPreviewSource, uploadProgress);
        }

        /// <summary>
        /// Creates new variants from the provided <paramref name="items"/>.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="description"></param>
        /// <param name="customPreviewSource"></param>
        /// <returns></returns>
        public static Task<IEnumerable<AddNewVersionResult>> AddNewVariantAsync(
            this IVersionControlSystem vcs,
            IEnumerable<ItemNewVariantContentSourcePair> items,
            string description,
            IEnumerable<CustomVersionPreviewSource> customPreviewSource)
        {
            // Every item in the batch shares one empty progress sink, so no progress is reported
            // for any of them.
            var uploadProgress = new Progress<StoreFileContentProgressData>((d) => { });
            return vcs.AddNewVariantAsync(items, description, customPreviewSource, uploadProgress);
        }


        /// <summary>
        /// Revert front end file content for this item to latest version.        
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static async Task<RevertFileContentToVersionResult> RevertFileContentToLatestVersionAsync(
            this IVersionControlSystem vcs,
            IBaseItem item)
        {
            // The item is wrapped in a one-element array so the batch revert can be reused for a
            // single item.
            var result = await vcs.RevertFileContentToLatestVersionAsync(new[] { item }).ConfigureAwait(false);
            // The single item is wrapped in an array, so the first result is the one for this
            // item; an empty result makes First throw.
            return result.First();
        }

        /// <summary>
        /// Creates new version from the provided <paramref name="item"/>.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public static async Task<RollbackToVersionResult> RollbackToVersionAsync(
            this IVersionControlSystem vcs,
            ItemRollbackToRevisionData item,
            string description)
        {
            // Rollback still uploads content, and the underlying call needs a progress sink even
            // when nobody watches it. This one ignores every report.
            var uploadProgress = new Progress<StoreFileContentProgressData>(d => { });

            var result = await vcs.RollbackToVersionAsync(
                new[] { item },
                description,
                uploadProgress).ConfigureAwait(false);

            // Only one rollback entry was sent, so First picks its result; an empty result
            // sequence throws InvalidOperationException.
            return result.First();
        }

        /// <summary>
        /// Creates new version from the provided collection of <paramref name="items"/>.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<RollbackToVersionResult>> RollbackToVersionAsync(
            this IVersionControlSystem vcs,
            IEnumerable<ItemRollbackToRevisionData> items,
            string description)
        {
            // The progress sink is shared by all rollback entries and ignores every report.
            var uploadProgress = new Progress<StoreFileContentProgressData>(d => { });
            var result = await vcs.RollbackToVersionAsync(
                items,
                description,
                uploadProgress).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Rollback file content to a <paramref name="version"/>.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="version"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public static async Task<RollbackToVersionResult> RollbackToVersionAsync(
            this IVersionControlSystem vcs,
            IBaseItem item,
            IVersionDetails version,
            string description)
        {
            // The rollback entry is built here from the item and the target version, so callers do
            // not have to build ItemRollbackToRevisionData themselves.
            var uploadProgress = new Progress<StoreFileContentProgressData>((d) => { });
            var result = await vcs.RollbackToVersionAsync(
                new[] { new ItemRollbackToRevisionData(item, version) },
                description,
                uploadProgress).ConfigureAwait(false);

            // The item and version are paired into a single rollback entry, so First returns the
            // result for that pair; an empty result throws.
            return result.First();
        }

        /// <summary>
        /// Removes the provided <paramref name="item"/> from version control.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static Task RemoveFromVersionControlAsync(
            this IVersionControlSystem vcs,
            IBaseItem item)
        {
            // The single item is wrapped in an array for the batch call, and the task completes
            // when that batch call completes.
            return vcs.RemoveFromVersionControlAsync(new[] { item });
        }
    }
}
