/*
 * Check-box menu command that flips the apply-on-children flag of each chosen tag's
 * show-files-in-subtags data and saves it through the tags manager. It shows as checked only when
 * every chosen tag already has the flag set. Failed updates are logged and reported to the user as
 * a popup notification.
 */
using Connecter.Model;
using Connecter.Model.Tags;
using Connecter.Model.BusinessObjects;
using Connecter.UI;
using sybelio.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.ViewModels.Tags
{
	internal class ToggleShowFilesInSubtagsApplyOnChildrenCommand : CheckableCommandBase, ICheckableCommand<TagsViewContextMenuCommandContext>
	{
		private const string Title = "Apply on subtags";
		public override ElementType CommandType => TagsContxtMenuCommandTypes.Group2;
		public override double OrderingPriority => 20;

		private readonly ITagsManager mTagsManager;
		private readonly IPopupNotificationsQueue mPopupNotificationQueue;

		public ToggleShowFilesInSubtagsApplyOnChildrenCommand(ITagsManager tagsManager, IPopupNotificationsQueue popupNotificationQueue)
		{
			mTagsManager = tagsManager;
			mPopupNotificationQueue = popupNotificationQueue;
		}

		public CheckableCommandStatus GetStatus(TagsViewContextMenuCommandContext ctx)
		{
			// One tag without the flag makes the box unchecked; with no tags at all, Any is false
			// and the box shows checked.
			if (ctx.TagViews.Any(v => !v.Tag.ShowFilesInSubtags.ApplyOnChildren))
			{
				return CheckableCommandStatus.Enabled(Title, false);
			}

			return CheckableCommandStatus.Enabled(Title, true);
		}

		/// <summary>
		/// The outer catch keeps a failure while starting the updates from escaping this async void
		/// method.
		/// </summary>
		public async void Execute(TagsViewContextMenuCommandContext ctx)
		{
			try
			{
				var tasks = new List<Task>();

				foreach (ITag tag in ctx.TagViews.Select(v => v.Tag))
				{
					// Each tag is toggled from its own value, so in a mixed selection set tags are
					// cleared and unset tags are set.
					ShowFilesInSubtagsData toggled = tag.ShowFilesInSubtags.ToggleApplyOnChildren();
					tasks.Add(mTagsManager.UpdateShowFilesInSubtagsAsync(tag, toggled));
				}

				// All updates are started before this single await; after it, the code may
				// continue off the calling thread.
				IEnumerable<Exception> exceptions = await TaskHelper.SafeAwaitTasks(tasks).ConfigureAwait(continueOnCapturedContext: false);
				if (exceptions.Any())
				{
					// Logging is moved to a background task so writing the errors does not delay
					// the notification.
					Task.Run(() =>
					{
						foreach (Exception exception in exceptions)
						{
							Log.Error(exception, "Error while updating ShowFilesInSubtags");
						}
					});

					// Example: three tags with three failures gives the full-failure text, while
					// one failure out of three gives the partial text.
					string notificationText = exceptions.Count() ==
						ctx.TagViews.Count() ? "Updating Show files in subtags failed" : "Updating Show files in subtags on some tags failed";

					mPopupNotificationQueue.PushNotification(notificationText);
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Error while updating ShowFilesInSubtags");
				mPopupNotificationQueue.PushNotification("Updating Show files in subtags failed");
			}
		}
	}
}
