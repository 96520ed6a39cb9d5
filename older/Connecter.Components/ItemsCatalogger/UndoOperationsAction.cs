/*
 * Reverses the changes recorded in an operations file on a thread-pool task. Records are handled
 * one at a time in file order: a tag the tool created is deleted outright, while for an existing
 * tag only the recorded items are untagged. A record is removed from the file once reversed, or
 * once its tag no longer exists; a record whose step throws is logged and kept, so a later undo
 * tries it again.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio.Diagnostics;

namespace Connecter.Model.ItemsCatalogger
{
    internal class UndoOperationsAction
    {
        public UndoOperationsAction(ITagsManager tagsManager, IItemsManager itemsManager, IRootTagsContainer tagsContainer, OperationsFile operationsFile)
        {
            mTagsManager = tagsManager;
            mItemsManager = itemsManager;
            // The root tags are captured once here, so roots added after construction are not
            // searched.
            mRootTags = tagsContainer.ToImmutableArray();
            mOperationsFile = operationsFile;
        }

        public Task ExecuteAsync()
        {
            return Task.Run(async () =>
            {
                foreach (var operation in mOperationsFile.GetOperations())
                {
                    // The stored Guid string is converted back and compared as a Guid value.
                    var tag = mRootTags.DescendantsAndSelf()
                                       .FirstOrDefault(t => t.Guid == operation.TagGuid.ToGuid());
                    if (tag == null)
                    {
                        // The tag is already gone, so there is nothing left to reverse and the
                        // record is dropped.
                        mOperationsFile.Remove(operation);
                        continue;
                    }

                    if (operation.TagAddedFromTool)
                    {
                        await RemoveCategoryAsync(operation, tag).ConfigureAwait(false);
                    }
                    else
                    {
                        await UntagItemsAsync(operation, tag).ConfigureAwait(false);
                    }
                }
            });
        }

        private async Task RemoveCategoryAsync(OperationData operation, ITag category)
        {
            try
            {
                await mTagsManager.DeleteTagAsync(category).ConfigureAwait(false);
                mOperationsFile.Remove(operation);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while removing category");
            }
        }

        private async Task UntagItemsAsync(OperationData operation, ITag category)
        {
            try
            {
                var itemsToUntag = new List<IBaseItem>();
                foreach (var itemPath in operation.FilePaths)
                {
                    var item = mItemsManager.GetItemFor(itemPath);
                    // Paths that no longer map to an item are skipped, and the remaining items are
                    // still untagged.
                    if (item != null)
                    {
                        itemsToUntag.Add(item);
                    }
                }

                await mItemsManager.UntagItemsAsync(itemsToUntag, category).ConfigureAwait(false);
                mOperationsFile.Remove(operation);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while removing items from category");
            }
        }

        private readonly ITagsManager mTagsManager;
        private readonly IItemsManager mItemsManager;
        private readonly ImmutableArray<ITag> mRootTags;
        private readonly OperationsFile mOperationsFile;
    }
}
