/*
 * Lets the user pick an icon for one or more tags by sending an icon-selection message that
 * carries preselected values and a callback. When the callback fires, it may ask whether existing
 * subtag icons should be overridden. It then updates each tag's icon through the tags manager.
 * Failures are logged and reported in a dialog, with a different message when only some tags in a
 * batch fail.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Model.Tags.ApplicationServices
{
	//=================================================================================================================
	internal class ChangeTagsIconViewActionParams
	{
		//=============================================================================================================
		public IEnumerable<ITag> Tags
		{
			get;
			private set;
		}

		//=============================================================================================================
		public ChangeTagsIconViewActionParams(ITag tag)
			: this(new ITag[] { tag })
		{
		}

		//=============================================================================================================
		public ChangeTagsIconViewActionParams(IEnumerable<ITag> tags)
		{
			this.Tags   = tags;
		}
	};
}


namespace Connecter.Model.Tags.ApplicationServices
{
	using Connecter.Services;
	using sybelio.Diagnostics;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using BusinessObjects;
	using Messaging;

	//=================================================================================================================
	internal class ChangeTagsIconViewAction
	{
		//=============================================================================================================
		private readonly ITagsManager mTagsManager;
		private readonly IMessageDialog	mMessageDialog;
		private readonly IMessageMediator mMessageMediator;

		private readonly IEnumerable<ITag> mTags;

		//=============================================================================================================
		public ChangeTagsIconViewAction(ITagsManager tagsManager, IMessageDialog messageDialog, IMessageMediator messageMediator, ChangeTagsIconViewActionParams prms)
		{
			mTagsManager	    = tagsManager;
			mMessageDialog	    = messageDialog;
			mMessageMediator    = messageMediator;

			mTags			    = prms.Tags;
		}

		//=============================================================================================================
		public void Execute()
		{
			string selectedIconID;
			bool initialApplyToChildrenValue;
			// Works out the preselected icon and the initial "apply to children" flag for the
			// selector before the message is sent.
			GetDefaultColorSelectorValues(out initialApplyToChildrenValue, out selectedIconID);

			var message = new SelectIconMessage(mTagsManager.DefaultIconID,
				selectedIconID, initialApplyToChildrenValue,
				OnIconSelected);

            // OnIconSelected is handed over as the callback, so the rest of the work happens only
            // after a selection comes back through the message.
            mMessageMediator.SendMessage(message);
        }

		//=============================================================================================================
		private void GetDefaultColorSelectorValues(out bool initialApplyToChildrenValue, out string selectedIconID)
		{
			selectedIconID = null;
			initialApplyToChildrenValue = false;

			// Values are preselected only when exactly one tag is being edited. For several tags
			// the selector opens with no icon and the flag off.
			if (mTags.Count() == 1)
			{
				var tag	= mTags.First();
				if (tag.Icon != null
					&& !tag.Icon.IconID.IsNullOrEmpty())
				{
					selectedIconID      = tag.Icon.IconID;
					initialApplyToChildrenValue = tag.Icon.ApplyOnChildren;
				}
				else
				{
					// An icon inherited from a parent is preselected, but the apply-to-children
					// flag stays false because that setting belongs to the parent.
					var parentIcon = tag.GetParentIconWithApplyOnChildren();
					if (parentIcon != null)
                    {
						selectedIconID      = parentIcon.IconID;
                    }
				}
			}
		}

        //=============================================================================================================
        private void OnIconSelected(string selectedIconID, bool applyToChildren)
        {
            // Any exception from the whole change, including the dialog and the updates, is logged
            // and shown to the user here.
            ChangeIconsAsync(mTags, selectedIconID, applyToChildren)
                .CaptureContext()
                .OnError(ex => {
                    Log.Error(ex, "exception while trying to change icon for tags");
                    mMessageDialog.ShowError(ex, "Cloud not change icon of tag\nSomething when very wrong...");
                });
        }
        
        //=============================================================================================================
        private async Task ChangeIconsAsync(IEnumerable<ITag> mTags, string iconID, bool applyToChildren)
        {
            var tagIcon     = new TagIcon(iconID, applyToChildren);

            // Subtag icons are cleared only when the new icon is applied to children. The question
            // below can still turn this off.
            var removeIconsFromChildren = tagIcon.ApplyOnChildren;

            if (tagIcon.ApplyOnChildren)
            {
                // The override question is asked only if at least one of the tags already has a
                // subtag with its own icon.
                if (mTags.Any(t => t.HasChildrenWithAssignedIcon()))
                {
                    var result	= await mMessageDialog.ShowQuestionAsync(
                        "One or more subtags already have assigned icons.\nWould you like to override using the current icon?",
                        yesButtonCaption:	"Override",
                        noButtonCaption:		"Cancel",
                        showCancel:	true,
                        cancelButtonCaption:	"Cancel").ConfigureAwait(false);

                    // Only an explicit Yes overrides existing subtag icons; No and the cancel
                    // result both keep them.
                    if (result != MessageDialogResult.Yes)
                    {
                        removeIconsFromChildren = false;
                    }
                }
            }

            // With exactly one tag, the manager is called directly and any exception reaches
            // OnIconSelected's error handler.
            if (mTags.Count() == 1)
            {
                await UpdateSingleTagIconAsync(mTags.First(), tagIcon, removeIconsFromChildren).ConfigureAwait(false);
            }
            else
            {
                await UpdateMultipleTagsIconAsync(mTags, tagIcon, removeIconsFromChildren).ConfigureAwait(false);
            }
        }

        //=============================================================================================================
        private async Task UpdateSingleTagIconAsync(ITag tag, TagIcon tagIcon, bool removeIconsFromChildren)
        {
            await mTagsManager.UpdateTagIconAsync(tag, tagIcon, removeIconsFromChildren).ConfigureAwait(false);
        }

        //=============================================================================================================
        private async Task UpdateMultipleTagsIconAsync(IEnumerable<ITag> tags, TagIcon tagIcon, bool removeIconsFromChildren)
        {
            // Each tag gets its own UpdateTagIconAsync call with the same TagIcon instance.
            var allTasks    = tags.Select(t => mTagsManager.UpdateTagIconAsync(t, tagIcon, removeIconsFromChildren));

            // Failures are collected instead of thrown, so a failure on one tag does not stop the
            // updates on the others.
            var exceptions  = await TaskHelper.SafeAwaitTasks(allTasks).ConfigureAwait(false);
            if (exceptions.Any())
            {
                // Logging runs on a background task, so it does not delay the error dialog.
                Task.Run(() =>
                {
                    foreach (var exception in exceptions)
                    {
                        Log.Error(exception, "Error while updating tag icons");
                    }
                });

                // The full-failure message is chosen only when the number of exceptions equals the
                // number of tags, e.g. 3 failures out of 3 tags. 1 failure out of 3 gives the
                // partial-failure message.
                if (exceptions.Count() == tags.Count())
                {
                    mMessageDialog.ShowErrorAsync("Changing icons failed");
                }
                else
                {
                    mMessageDialog.ShowErrorAsync("Changing icons on some tags failed");
                }
            }
        }
    }
}
