/*
 * Wraps tagging a set of items with one tag as an undoable action, with the parameters object
 * carrying the tag and items into the constructor. ExecuteAsync and redo ask the items manager to
 * tag the items and keep the returned result, and undo relies on that result. Undo removes the
 * tag, then re-applies each tag the result reports as affected in the hierarchy. Tagging failures
 * are logged, shown to the user and rethrown.
 */
using System;
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using System.Threading.Tasks;
using sybelio.Diagnostics;

namespace Connecter.Model.Items.ItemsTagging
{
    internal class TagItemsActionParams
    {
        public ITag Tag { get; private set; }

        public IEnumerable<IBaseItem> Items { get; private set; }
        
        public TagItemsActionParams(ITag tag, IEnumerable<IBaseItem> items)
        {
            Tag = tag;
            Items = items;
        }
    }

    internal class TagItemsAction : IUndoAction
    {
        private readonly IItemsManager mItemsManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly ITag mTag;
        private readonly IEnumerable<IBaseItem> mItems;

        /// <summary>
        /// Null until a tagging call completes; a failed call keeps the previous value because the
        /// assignment happens only after the await returns.
        /// </summary>
        private TagItemsResult mTagResult;

        public UndoActionInfo ActionInfo
        {
            get { return msAcionInfo; }
        }

        private static readonly UndoActionInfo msAcionInfo = new UndoActionInfo("Tag assets");

        public TagItemsAction(IItemsManager itemsManager, IMessageDialog messageDialog, TagItemsActionParams prms)
        {
            mItemsManager = itemsManager;
            mMessageDialog = messageDialog;
            mTag = prms.Tag;
            mItems = prms.Items;
        }

        public async Task<TagItemsResult> ExecuteAsync()
        {
            return mTagResult = await TagItemsCoreAsync(mItems, mTag).ConfigureAwait(false);
        }

        async Task IUndoAction.RedoAsync()
        {
            mTagResult = await TagItemsCoreAsync(mItems, mTag).ConfigureAwait(false);
        }

        async Task IUndoAction.UndoAsync()
        {
            // With no stored result there is nothing recorded to reverse, so undo does nothing.
            if (mTagResult != null)
            {
                await mItemsManager.UntagItemsAsync(mItems, mTag).ConfigureAwait(false);

                try
                {
                     var affectedTags = mTagResult.AffectedTagsInHierarchy;
                     foreach (var change in affectedTags)
                     {
                        // Re-tags the same items with each tag the tagging result listed as
                        // affected; a failure in this loop is logged and swallowed, while a
                        // failure in the untag call above propagates to the caller.
                        await mItemsManager.TagItemsAsync(mItems, change.Tag).ConfigureAwait(false);
                     }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error while trying to restore affected categories state while redoing {0}", GetType().Name);
                }
            }
        }

        private async Task<TagItemsResult> TagItemsCoreAsync(IEnumerable<IBaseItem> items, ITag tag)
        {
            try
            {
                return await mItemsManager.TagItemsAsync(items, tag).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while tagging items");
                // The dialog task is not awaited, so the exception is rethrown without waiting for
                // the user.
                mMessageDialog.ShowErrorAsync(e, "Could not tag items.\nSomething went very wrong ...");
                throw;
            }
        }
    }
}
