/*
 * Undoes logged catalogue operations on the thread pool. For each entry it finds the tag by GUID
 * among the root tags and their descendants. If the tool created the tag, it deletes the whole
 * tag; otherwise it removes the tag from the recorded items. An entry leaves the log only when its
 * undo succeeds or its tag no longer exists. Failures are logged and the entry is kept for a later
 * run.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;

using Connecter.Model;
using Connecter.Model.BusinessObjects;

using sybelio.Diagnostics;

namespace Connecter.Components.ImageItemsCatalogger
{
    internal class UndoOperationsAction
    {
        private readonly ITagsManager mTagsManager;
        private readonly IItemsManager mItemsManager;
        private readonly ImmutableArray<ITag> mRootTags;
        private readonly OperationsFile mOperationsFile;

        public UndoOperationsAction (ITagsManager tagsManager, IItemsManager itemsManager, IRootTagsContainer tagsContainer, OperationsFile operationsFile)
        {
            mTagsManager = tagsManager;
            mItemsManager = itemsManager;
            // A snapshot taken at construction; tags created after this are not searched.
            mRootTags = tagsContainer.ToImmutableArray ();
            mOperationsFile = operationsFile;
        }

        public Task ExecuteAsync ()
        {
            return Task.Run (async () => {
                // Loops over a copy of the log, so removing entries inside the loop is allowed.
                foreach (var operation in mOperationsFile.GetOperations ()) {
                    var tag = mRootTags.DescendantsAndSelf ().FirstOrDefault (t => t.Guid == operation.TagGuid.ToGuid ());
                    // A tag that no longer exists has nothing to undo, so its entry is dropped.
                    if (tag == null) {
                        mOperationsFile.Remove (operation);
                        continue;
                    }

                    // Example: an entry with `TagAddedFromTool` true deletes the tag itself, and
                    // with false only untags its files.
                    if (operation.TagAddedFromTool)
                        await RemoveTagAsync (operation, tag).ConfigureAwait (false);
                    else
                        await UntagItemsAsync (operation, tag).ConfigureAwait (false);
                }
            });
        }

        private async Task RemoveTagAsync (OperationData operation, ITag tag)
        {
            try {
                await mTagsManager.DeleteTagAsync (tag).ConfigureAwait (false);
                // Reached only if the delete did not throw; on failure the entry stays in the log.
                mOperationsFile.Remove (operation);
            } catch (Exception e) {
                Log.Error (e, "Error while removing tag");
            }
        }

        private async Task UntagItemsAsync (OperationData operation, ITag tag)
        {
            var items = new List<IBaseItem> ();
            foreach (var path in operation.FilePaths) {
                var item = mItemsManager.GetItemFor (path);
                // Paths with no matching item are skipped; untagging still runs when none match.
                if (item != null)
                    items.Add (item);
            }

            try {
                await mItemsManager.UntagItemsAsync (items, tag).ConfigureAwait (false);
                // Like the delete branch, the entry is removed only after the untag succeeds.
                mOperationsFile.Remove (operation);
            } catch (Exception e) {
                Log.Error (e, "Error while removing items from tag");
            }
        }
    }
}
