/*
 * Exposes tagging and untagging of items as undoable actions, shared as one instance per MEF
 * container. Each public call hands the change to the items manager, registers an undo action with
 * the undo manager, and pushes a popup whose UNDO button asks the undo manager to undo that action
 * if it still matches. Failures are logged and shown to the user through the message mediator; a
 * tagging failure is then rethrown to the caller, while an untagging failure is not. The nested
 * undo actions call back into the service's private items manager and keep the TagItemsResult, so
 * that reversing a tagging can re-apply the tags listed in AffectedTagsInHierarchy.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter.Messaging;
using Connecter.Model.BusinessObjects;
using sybelio.Diagnostics;

#endregion

namespace Connecter.Model.Items
{
    [Export(typeof (IItemsTaggingApplicationService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ItemsTaggingApplicationService : IItemsTaggingApplicationService
    {
        private readonly IUndoManager mUndoManager;
        private readonly IItemsManager mItemsManager;
        private readonly IMessageMediator mMessageMediator;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;

        [ImportingConstructor]
        public ItemsTaggingApplicationService(IUndoManager undoManager,
                                              IItemsManager itemsManager,
                                              IMessageMediator messageMediator,
                                              IPopupNotificationsQueue popupNotificationsQueue)
        {
            mUndoManager = undoManager;
            mItemsManager = itemsManager;
            mMessageMediator = messageMediator;
            mPopupNotificationsQueue = popupNotificationsQueue;
        }

        public async Task<TagItemsResult> TagItemsAsync(IEnumerable<IBaseItem> items, ITag tag)
        {
            // If tagging fails, TagItemsCoreAsync has already reported the error and rethrows, so
            // no undo action or popup is created.
            TagItemsResult tagResult = await TagItemsCoreAsync(items, tag);
            var undoAction = new TagItemsUndoRedoAction(this, tagResult, items, tag);
            // The registration task is not awaited, so the popup is pushed without waiting for
            // registration to finish.
            mUndoManager.RegisterActionAsync(undoAction);
            // The label is singular only when the sequence has exactly one element; items is
            // enumerated again here, so a lazy sequence is evaluated once more.
            mPopupNotificationsQueue.PushNotification(
                PopupNotification.WithButton(items.Count() == 1 ? "FILE TAGGED" : "FILES TAGGED", "UNDO",
                                             () => { mUndoManager.UndoIfActionMatchesAsync(undoAction.ActionInfo); }));

            return tagResult;
        }

        public async Task UntagItemsAsync(IEnumerable<IBaseItem> items, ITag tag)
        {
            try
            {
                // The undo action and the popup are created only after the manager call succeeds;
                // any exception skips straight to the catch block.
                await mItemsManager.UntagItemsAsync(items, tag).ConfigureAwait(false);
                var undoAction = new UntagItemsUndoRedoAction(this, items, tag);
                mUndoManager.RegisterActionAsync(undoAction);
                mPopupNotificationsQueue.PushNotification(
                    PopupNotification.WithButton(items.Count() == 1 ? "FILE UNTAGGED" : "FILES UNTAGGED", "UNDO",
                                                 () => { mUndoManager.UndoIfActionMatchesAsync(undoAction.ActionInfo); }));
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so callers see a completed task even when
                // untagging failed.
                Log.Error(ex, "Error while untagging items");

                mMessageMediator
                    .SendWorkAsync(m => m.SendShowErrorMessage(ex,
                                                               "Could not remove items from categories.\nSomething went very wrong ..."),
                                   DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Shared by TagItemsAsync and by both undo actions, so every re-tagging reports its errors
        /// to the user in the same way.
        /// </summary>
        private async Task<TagItemsResult> TagItemsCoreAsync(IEnumerable<IBaseItem> items, ITag tag)
        {
            try
            {
                TagItemsResult tagResult = await mItemsManager.TagItemsAsync(items, tag).ConfigureAwait(false);

                return tagResult;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while tagging items");

                mMessageMediator
                    .SendWorkAsync(m => m.SendShowErrorMessage(ex, "Could not add items to categories.\nSomething went very wrong ..."),
                                   DispatcherPriority.Normal);

                // Rethrowing lets TagItemsAsync skip registering an undo action, and lets the undo
                // actions' callers see the failure.
                throw;
            }
        }

        private class UntagItemsUndoRedoAction : IUndoAction
        {
            private const string DisplayName = "Untag files";
            private readonly ITag mTag;
            private readonly IEnumerable<IBaseItem> mItems;
            private readonly ItemsTaggingApplicationService mService;
            /// <summary>
            /// Stays null until UndoAsync has tagged the items again, so RedoAsync does nothing
            /// before a first undo.
            /// </summary>
            private TagItemsResult mTagResult;

            public UntagItemsUndoRedoAction(ItemsTaggingApplicationService service, IEnumerable<IBaseItem> items, ITag tag)
            {
                mTag = tag;
                mItems = items;
                mService = service;
                ActionInfo = new UndoActionInfo(DisplayName);
            }

            public UndoActionInfo ActionInfo { get; private set; }

            /// <summary>
            /// Redo removes the tag again and then re-applies each tag in the hierarchy that the
            /// undo's tagging reported as affected, since untagging alone would also clear those.
            /// </summary>
            public async Task RedoAsync()
            {
                if (mTagResult != null)
                {
                    await mService.mItemsManager.UntagItemsAsync(mItems, mTag).ConfigureAwait(false);

                    //If I restore all affectedtags in hierarchy at once this fails because the manager repository is not thread safe ...
                    try
                    {
                        IEnumerable<ITag> tagHierarchyList = mTagResult.AffectedTagsInHierarchy;

                        // Each tag is awaited before the next one starts, so the items manager
                        // handles one tagging call at a time.
                        foreach (ITag tagHierarchyItem in tagHierarchyList)
                        {
                            await mService.mItemsManager.TagItemsAsync(mItems, tagHierarchyItem);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex,
                                  "Error while trying to restore affected categories state while redoing {0}",
                                  GetType().Name);
                    }
                }
            }

            /// <summary>
            /// Undoing an untag tags the items again and keeps the new result, so a later redo
            /// knows which hierarchy tags to restore.
            /// </summary>
            public async Task UndoAsync()
            {
                TagItemsResult tagResult = await mService.TagItemsCoreAsync(mItems, mTag).ConfigureAwait(false);

                mTagResult = tagResult;
            }
        }

        private class TagItemsUndoRedoAction : IUndoAction
        {
            private const string DisplayName = "Tag files";
            private readonly ITag mTag;
            private readonly IEnumerable<IBaseItem> mItems;
            private readonly ItemsTaggingApplicationService mService;
            /// <summary>
            /// Starts as the result of the original tagging, which TagItemsAsync always supplies
            /// because a failed tagging throws before this action is built; each redo replaces it.
            /// </summary>
            private TagItemsResult mTagResult;

            public TagItemsUndoRedoAction(ItemsTaggingApplicationService service, TagItemsResult tagResult,
                                          IEnumerable<IBaseItem> items, ITag tag)
            {
                mTag = tag;
                mItems = items;
                mService = service;
                mTagResult = tagResult;
                ActionInfo = new UndoActionInfo(DisplayName);
            }

            public UndoActionInfo ActionInfo { get; private set; }

            /// <summary>
            /// Redo tags the items again through the core method, and stores the fresh result so
            /// the next undo restores the current affected hierarchy.
            /// </summary>
            public async Task RedoAsync()
            {
                TagItemsResult result = await mService.TagItemsCoreAsync(mItems, mTag).ConfigureAwait(false);
                mTagResult = result;
            }

            public async Task UndoAsync()
            {
                // Undo removes the tag, then re-tags every tag in AffectedTagsInHierarchy one at a
                // time; for example, if tagging touched two tags in the hierarchy, two sequential
                // tagging calls follow the single untag.
                if (mTagResult != null)
                {
                    await mService.mItemsManager.UntagItemsAsync(mItems, mTag).ConfigureAwait(false);

                    //If I restore all affectedtags in hierarchy at once this fails because the manager repository is not thread safe ...
                    try
                    {
                        IEnumerable<ITag> tagHierarchyList = mTagResult.AffectedTagsInHierarchy;

                        foreach (ITag tagHierarchyItem in tagHierarchyList)
                        {
                            await mService.mItemsManager.TagItemsAsync(mItems, tagHierarchyItem);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex,
                                  "Error while trying to restore affected categories state while redoing {0}",
                                  GetType().Name);
                    }
                }
            }
        }
    }
}
