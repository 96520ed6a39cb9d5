/*
 * Records comments and workflow statuses on an item's versions, edits the text of an existing
 * comment, reads a version's activity history and checks content before a new version is created.
 * Each write runs inside a workspace command opened with SaveChanges. Status changes also run
 * inside a concurrent committing transaction: the stored version entity is changed first, then the
 * in-memory item's version statuses are updated using the same transaction. Permission checks run
 * before any workspace command starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem {
    internal partial class VersionControlSystem : IVersionControlSystem {
        public async Task AddCommentToVersionAsync(IBaseItem item, IVersionDetails versionDetails,
                                            string text) {
            mPermissionsManager.VerifyPermissions(ItemPermissions.VersionControl.Comment);
            await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, (ctx) => {
                // Loads the stored version by its ID, builds a comment attributed to Publisher,
                // and adds it to the comments provider within the same saving command.
                var entity = ctx.ItemVersionProvider().GetVersionByID(versionDetails.ID);
                var comment = entity.CreateComment(Publisher, text);
                ctx.ItemVersionCommentsProvider().Add(comment);
            }).ConfigureAwait(false);
            
        }
        public async Task UpdateCommentAsync(IComment comment, string text) {
            // Null or empty text is rejected before the store is touched.
            if(StringUtil.IsNullOrEmpty(text)) {
                throw new ArgumentException("Comment text cannot be empty");
            }
            // The command's result says whether a stored comment with this Guid was found and
            // changed.
            var wasSaved = await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, (ctx) => {
                var entity = ctx.ItemVersionCommentsProvider().GetByGuid(comment.Guid);
                if(entity != null) {
                    entity.Text = text;
                    return true;
                }
                return false;
            }).ConfigureAwait(false);
            // The caller's comment object is updated only after a successful lookup, so an unknown
            // Guid leaves it unchanged. The cast requires the concrete Comment type and throws
            // InvalidCastException for any other implementation.
            if (wasSaved) {
                ((Comment)comment).Text = text;
            }
        }


        public async Task AddStatusToVersionAsync(IBaseItem item, IVersionDetails version, Status status) {
            mPermissionsManager.VerifyPermissions(ItemPermissions.VersionControl.ChangeWorkflowStatus);
            // The workspace command is awaited inside the transaction, so the item's cached
            // statuses are updated only after the save command has completed.
            await mTransactionManager.ExecuteConcurrentTransactionAsync(TransactionOptions.Commit, async (tx) => {
                await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, (cmdCtx) => {
                    var entity = cmdCtx.ItemVersionProvider().GetVersionByID(version.ID);
                   var res = entity.UpdateStatus(status, Publisher);
                    // When UpdateStatus reports that the status was removed, the returned status
                    // entity is deleted in the same command.
                    if (res.WasRemoved) {
                        cmdCtx.ItemVersionProvider().Delete(res.StatusEntity);
                    }
                }).ConfigureAwait(false);
                ((BaseItem)item).UpdateVersionStatuses(tx, version.VersionNumber, status);
            }).ConfigureAwait(false);
        }
        
        public async Task UpdateStatusesAsync(IBaseItem item, IVersionDetails version,
                                          IEnumerable<Status> statuses, string commentText) {
            // Each permission is checked only for the part actually requested. With no statuses
            // and no comment text, no check runs.
            if (statuses.Any()) {
                mPermissionsManager.VerifyPermissions(ItemPermissions.VersionControl.ChangeWorkflowStatus);
            }
            if (StringUtil.IsNotNullOrEmpty(commentText)) {
                mPermissionsManager.VerifyPermissions(ItemPermissions.VersionControl.Comment);
            }

            // statuses is enumerated several times, so it must yield the same items on every pass.
            await mTransactionManager.ExecuteConcurrentTransactionAsync(TransactionOptions.Commit, async (tx) => {
                await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, (cmdCtx) => {
                   var entity = cmdCtx.ItemVersionProvider().GetVersionByID(version.ID);
                   if(statuses.Any()) {
                        // Statuses are applied in the given order, and each one may delete a
                        // removed status entity.
                        foreach (var status in statuses) {
                           var r = entity.UpdateStatus(status, Publisher);
                            if (r.WasRemoved) {
                               cmdCtx.ItemVersionProvider().Delete(r.StatusEntity);
                            }
                        }
                   }
                    // The comment is saved in the same command as the status changes.
                    if (StringUtil.IsNotNullOrEmpty(commentText)) {
                        var comment = entity.CreateComment(Publisher, commentText);
                        cmdCtx.ItemVersionCommentsProvider().Add(comment);
                    }
                }).ConfigureAwait(false);
                // The item is updated once per status, in the same order, using the transaction
                // passed in.
                if (statuses.Any()) {
                    foreach (var status in statuses) {
                        ((BaseItem)item).UpdateVersionStatuses(tx, version.VersionNumber, status);
                    }
                }
            }).ConfigureAwait(false);
        }
        public async Task<IEnumerable<VersionActivity>> GetActivityHistoryAsync(IVersionDetails version) {
            // A read-only query with no permission check. The entries it returns are activity
            // history records, not only comments.
            var comments = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync((ctx) => {
                return ctx.ItemVersionsProvider().GetActivityHistory(version.ID);
            }).ConfigureAwait(false);
            // Each entry is mapped to a VersionActivity and materialized with ToArray, so the
            // result does not depend on the query context.
            return comments.Select((e) => e.CreateActivity()).ToArray();
        }
        public async Task<ValidateForNewVersionResult> ValidateForNewVersionAsync(ItemNewVersionContentSourcePair item,
                                                                                   CancellationToken cancellation) {
            // A new action is built on each call, and the cancellation token is passed through its
            // parameters.
            var action = new ValidateForNewVersionAction(mFileSystem, mStorageProvider, new ValidateForNewVersionActionParams(item, cancellation));
            return await action.ExecuteAsync().ConfigureAwait(false);
        }
        
        async void okNewFolderClickEventHandler(DirectoryPath newDirectoryPath) {
        }
    }
}
