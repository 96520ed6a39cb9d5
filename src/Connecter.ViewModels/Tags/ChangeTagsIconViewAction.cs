/*
 * Changes the icon of one or more tags in two stages. Execute fills a SelectIconMessage with the
 * manager's default icon and, for a single tag, its current or inherited icon, then sends it
 * through the mediator with OnIconSelected as the callback. When the callback fires,
 * ChangeIconsAsync may ask whether existing subtag icons are overridden, then updates the tags
 * through the tags manager. That update is either one call, or one call per tag with failures
 * collected and reported through the message dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.Tags
{
    internal class ChangeTagsIconViewAction
    {
        private readonly ITagsManager mTagsManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly IMessageMediator mMessageMediator;
        private readonly IEnumerable<ITag> mTags;

        public ChangeTagsIconViewAction(
            ITagsManager tagsManager,
            IMessageDialog messageDialog,
            IMessageMediator messageMediator,
            ChangeTagsIconViewActionParams prms)
        {
            mTagsManager = tagsManager;
            mMessageDialog = messageDialog;
            mMessageMediator = messageMediator;
            mTags = prms.Tags;
        }

        public void Execute()
        {
            string selectedIconID;
            bool initialApplyToChildrenValue;
            GetDefaultColorSelectorValues(out initialApplyToChildrenValue, out selectedIconID);
            var message = new SelectIconMessage(
                mTagsManager.DefaultIconID,
                selectedIconID,
                initialApplyToChildrenValue,
                OnIconSelected,
                null);
            mMessageMediator.SendMessage(message);
        }

        /// <summary>
        /// Preselection applies only to a single tag: with zero or several tags the outputs stay
        /// null and false, so the picker opens with nothing preselected.
        /// </summary>
        private void GetDefaultColorSelectorValues(out bool initialApplyToChildrenValue, out string selectedIconID)
        {
            selectedIconID = null;
            initialApplyToChildrenValue = false;

            if (mTags.Count() != 1)
            {
                return;
            }

            var tag = mTags.First();
            // The tag's own icon wins and also supplies the apply-to-children flag.
            if (tag.Icon != null && !StringUtil.IsNullOrEmpty(tag.Icon.IconID))
            {
                selectedIconID = tag.Icon.IconID;
                initialApplyToChildrenValue = tag.Icon.ApplyOnChildren;
                return;
            }

            // Without an own icon, the icon returned by GetParentIconWithApplyOnChildren, if any,
            // is preselected, while the flag stays false.
            var parentColor = tag.GetParentIconWithApplyOnChildren();
            if (parentColor != null)
            {
                selectedIconID = parentColor.IconID;
            }
        }

        private void OnIconSelected(string selectedIconID, bool applyToChildren)
        {
            // The returned task is not awaited here; the OnError handler logs any exception and
            // shows an error dialog.
            ChangeIconsAsync(
                mTags, 
                selectedIconID, 
                applyToChildren)
                .CaptureContext()
                .OnError(ex =>
                {
                    Log.Error(ex, "exception while trying to change icon for tags");
                    mMessageDialog.ShowError(ex, "Cloud not change icon of tag\nSomething when very wrong...");
                });
        }

        private async Task ChangeIconsAsync(
            IEnumerable<ITag> mTags,
            string iconID,
            bool applyToChildren)
        {
            var icon = new TagIcon(iconID, applyToChildren);
            var removeIconsFromChildren = icon.ApplyOnChildren;
            // The question is asked only when the new icon applies to children and some selected
            // tag already has a subtag with its own icon; otherwise the flag passes through
            // unchanged.
            if (removeIconsFromChildren && mTags.Any(t => t.HasChildrenWithAssignedIcon()))
            {
                var result =
                    await mMessageDialog
                       .ShowQuestionAsync(
                           "One or more subtags already have assigned icons.\nWould you like to override using the current icon?",
                          "Override",
                          "Cancel",
                          false,
                          "Cancel")
                       .ConfigureAwait(false);

                // Only an explicit Yes overrides existing subtag icons; any other result keeps
                // them.
                if (result != MessageDialogResult.Yes)
                {
                    removeIconsFromChildren = false;
                }
            }

            // One tag takes the direct path; any other count, including zero, goes through the
            // per-tag batch.
            if (mTags.Count() == 1)
            {
                await UpdateSingleTagIconAsync(mTags.First(), icon, removeIconsFromChildren)
                    .ConfigureAwait(false);
            }
            else
            {
                await UpdateMultipleTagsIconAsync(mTags, icon, removeIconsFromChildren)
                    .ConfigureAwait(false);
            }
        }

        private async Task UpdateSingleTagIconAsync(ITag tag, TagIcon tagIcon, bool removeIconsFromChildren)
        {
            await mTagsManager
                .UpdateTagIconAsync(tag, tagIcon, removeIconsFromChildren)
                .ConfigureAwait(false);
        }

        private async Task UpdateMultipleTagsIconAsync(IEnumerable<ITag> tags, TagIcon tagIcon, bool removeIconsFromChildren)
        {
            // Select is lazy, so each update task is created and started only when SafeAwaitTasks
            // enumerates the sequence.
            var actions = tags
                .Select(t =>
                        mTagsManager.UpdateTagIconAsync(t, tagIcon, removeIconsFromChildren));
            // Gathers the exceptions from the update tasks instead of throwing, so partial failure
            // can be told apart from total failure below.
            var exceptions = await TaskHelper.SafeAwaitTasks(actions)
                .ConfigureAwait(false);

            if (exceptions.Any())
            {
                Action logAndReleaseErrors = () =>
                {
                    foreach (var ex in exceptions)
                    {
                        Log.Error(ex, "Error while updating tag icons");
                    }
                };
                // Logging runs on the thread pool and is not awaited, so the error dialog is not
                // held up by it.
                Task.Run(logAndReleaseErrors);

                // Equal counts mean every update failed: with three tags and three exceptions the
                // message is "Changing icons failed", while one exception gives the
                // partial-failure message.
                if (exceptions.Count() == tags.Count())
                {
                    mMessageDialog
                        .ShowErrorAsync("Changing icons failed");
                }
                else
                {
                    mMessageDialog
                        .ShowErrorAsync("Changing icons on some tags failed");
                }
            }
        }
    }
}
