/*
 * Check-box menu command that turns show-files-in-subtags on or off for each chosen tag by
 * toggling its enabled flag and saving the result through the tags manager. The box is checked
 * only when the feature is already enabled on every chosen tag. Failed updates are logged and
 * announced as a popup notification.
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
using System.Windows.Threading;

namespace Connecter.ViewModels.Tags
{
	internal class ToggleShowFilesInSubtagsContextMenuCommand : CheckableCommandBase, ICheckableCommand<TagsViewContextMenuCommandContext>
	{
		private const string Title = "Show files in subtags";
		public override ElementType CommandType => TagsContxtMenuCommandTypes.Group2;
		public override double OrderingPriority => 10;

		private readonly ITagsManager mTagsManager;
		private readonly IPopupNotificationsQueue mPopupNotificationQueue;

		public ToggleShowFilesInSubtagsContextMenuCommand(ITagsManager tagsManager, IPopupNotificationsQueue popupNotificationQueue)
		{
			mTagsManager = tagsManager;
			mPopupNotificationQueue = popupNotificationQueue;
		}

		public CheckableCommandStatus GetStatus(TagsViewContextMenuCommandContext ctx)
		{
			// A single tag with the feature disabled shows the box unchecked; an empty context
			// leaves Any false, so it shows checked.
			if (ctx.TagViews.Any(v => !v.Tag.ShowFilesInSubtags.IsEnabled))
			{
				return CheckableCommandStatus.Enabled(Title, false);
			}

			return CheckableCommandStatus.Enabled(Title, true);
		}

		/// <summary>
		/// The catch block keeps any error thrown while starting the updates inside this async void
		/// method.
		/// </summary>
		public async void Execute(TagsViewContextMenuCommandContext ctx)
		{
			try
			{
				var tasks = new List<Task>();

				foreach (ITag tag in ctx.TagViews.Select(v => v.Tag))
				{
					// Toggling is per tag, so a mixed selection is flipped tag by tag rather than
					// set to one common value.
					ShowFilesInSubtagsData toggled = tag.ShowFilesInSubtags.ToggleIsEnabled();
					tasks.Add(mTagsManager.UpdateShowFilesInSubtagsAsync(tag, toggled));
				}

				// The updates run together and are awaited as a group; the continuation need not
				// resume on the calling thread.
				IEnumerable<Exception> exceptions = await TaskHelper.SafeAwaitTasks(tasks).ConfigureAwait(continueOnCapturedContext: false);
				if (exceptions.Any())
				{
					// The errors are written to the log on a background task, so the notification
					// below is not held up.
					Task.Run(() =>
					{
						foreach (Exception exception in exceptions)
						{
							Log.Error(exception, "Error while updating ShowFilesInSubtags");
						}
					});

					// Example: if both of two tags fail, the full-failure message is shown; if
					// only one fails, the partial message is shown.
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
