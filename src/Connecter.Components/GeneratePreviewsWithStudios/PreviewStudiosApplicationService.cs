/*
 * Runs the user-facing flow for adding, editing and removing preview studios. Each operation asks
 * the user through a settings or question dialog, hands the confirmed details to the generation
 * manager, and reports the outcome as popup notifications. Add and edit share one sequence: build
 * the details, show the settings dialog, stop on Cancel, call the manager, turn its status into a
 * notification, and on success offer to open the studio's folder. Removal asks for confirmation
 * once for the whole batch, removes studios one by one and ends with a single summary
 * notification.
 */
using Connecter.IO;
using Connecter.Services;
using sybelio;
using sybelio.Diagnostics;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
	/// <summary>
	/// MEF exports this as the service contract, and the Shared policy makes the container hand out
	/// one instance to every importer.
	/// </summary>
	[Export(typeof(IPreviewStudiosApplicationService))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class PreviewStudiosApplicationService : IPreviewStudiosApplicationService
	{
		/// <summary>
		/// MEF calls this constructor and supplies all four dependencies, which are stored once and
		/// never reassigned.
		/// </summary>
		[ImportingConstructor]
		public PreviewStudiosApplicationService(
			IMessageDialog messageDialog,
			ISettingsDialog settingsDialog,
			IPopupNotificationsQueue popupNotificationsQueue,
			IItemPreviewWithStudioGenerationManager itemPreviewWithStudioGenerationManager)
		{
			mMessageDialog = messageDialog;
			mSettingsDialog = settingsDialog;
			mPopupNotificationsQueue = popupNotificationsQueue;
			mItemPreviewWithStudioGenerationManager = itemPreviewWithStudioGenerationManager;
		}

		/// <summary>
		/// <see cref="studioFilePath"/> is optional and can be used to add a studio from a file path
		/// </summary>
		public async Task AddNewStudioAsync(FilePath studioFilePath = null)
		{
			try
			{
				// A null path is passed through as is, so the details start from defaults with no
				// source file.
				var addStudioDetails = PreviewRenderingStudioDetails.WithDefaults(studioFilePath);
				var addStudioSettingsOptions = new SettingsDialogOptions("Add new preview studio", (IconID)"PreviewStudioIconGeometry", addStudioDetails)
				{
					OKButtonCaption = "ADD STUDIO",
					CancelButtonCaption = "CANCEL",
					WindowWidth = 330
				};

				// Awaiting with ConfigureAwait(false) means the rest of the method may continue
				// off the calling context.
				var dialogResult = await mSettingsDialog.ShowDialogAsync(addStudioSettingsOptions).ConfigureAwait(false);
				// Any choice other than Cancel goes on to add the studio.
				if (dialogResult.UserChoice == DialogUserChoice.Cancel)
				{
					return;
				}

				mPopupNotificationsQueue.PushNotification("Adding studio");
				// The same details object that was given to the settings dialog is passed here.
				// Nothing is read back from dialogResult.
				var result = await mItemPreviewWithStudioGenerationManager.AddNewStudioAsync(addStudioDetails).ConfigureAwait(false);
				PushNotificationForAddStudio(result);
				if (result.IsSuccessful)
				{
					// This uses the path of the studio the manager returned, not the optional
					// input path, which may be null.
					await ShowAddOrUpdateStudioFinishedMessageDialogAsync(result.Studio.StudioFilePath).ConfigureAwait(false);
				}
			}
			catch (Exception x)
			{
				// Any exception from the dialog, the manager or the follow-up dialog ends up here.
				// It is logged and shown as a generic popup, so the returned task completes
				// without a fault.
				Log.Error(x, "Error while adding studio");
				mPopupNotificationsQueue.PushUnexpectedErrorOccured();
			}
		}

		public async Task EditStudioAsync(IPreviewRenderingStudio studio)
		{
			try
			{
				var editStudioDetails = PreviewRenderingStudioDetails.ForStudio(studio);
				var editStudioSettingsOptions = new SettingsDialogOptions("Edit preview studio", (IconID)"PreviewStudioIconGeometry", editStudioDetails)
				{
					OKButtonCaption = "SAVE",
					CancelButtonCaption = "CANCEL",
					WindowWidth = 330
				};

				var dialogResult = await mSettingsDialog.ShowDialogAsync(editStudioSettingsOptions).ConfigureAwait(false);
				if (dialogResult.UserChoice == DialogUserChoice.Cancel)
				{
					return;
				}

				mPopupNotificationsQueue.PushNotification("Updating studio");
				// The original studio object and the details edited in the dialog go to the
				// manager together.
				var result = await mItemPreviewWithStudioGenerationManager.UpdateStudioAsync(studio, editStudioDetails).ConfigureAwait(false);
				PushNotificationsForEditStudio(result);
				if (result == StudiosActionStatus.Successful)
				{
					// The folder offered is taken from the original studio object.
					await ShowAddOrUpdateStudioFinishedMessageDialogAsync(studio.StudioFilePath).ConfigureAwait(false);
				}
			}
			catch (Exception x)
			{
				Log.Error(x, "Error while updating studio");
				mPopupNotificationsQueue.PushUnexpectedErrorOccured();
			}
		}

		public async Task RemoveStudiosAsync(IEnumerable<IPreviewRenderingStudio> studios)
		{
			// This call is outside any try block, so an exception from the confirmation dialog
			// reaches the caller, unlike in add and edit.
			var result = await mMessageDialog.ShowQuestionWithWarningAsync(
				"Are you sure you want to remove this preview studio and its content?\n\n" +
				"Studio files and metadata will be deleted. There’s no undo!",
				"Yes, remove", "Cancel").ConfigureAwait(false);
			// Only an explicit Yes removes; any other answer cancels. The studios are enumerated
			// twice, by Count and by foreach.
			if (result != MessageDialogResult.Yes)
			{
				return;
			}

			var actionResults = new List<ActionResult<IPreviewRenderingStudio>>();
			// For example, two studios give "Removing Studios", and an empty sequence also gives
			// "Studios".
			var studiosName = studios.Count() == 1 ? "Studio" : "Studios";
			mPopupNotificationsQueue.PushNotificationFormat("Removing {0}", studiosName);
			foreach (var studio in studios)
			{
				try
				{
					var studioRemoveResult = await mItemPreviewWithStudioGenerationManager.RemoveStudioAsync(studio).ConfigureAwait(false);
					// Statuses not listed here add nothing to actionResults, so that studio counts
					// neither as a success nor as a failure.
					switch (studioRemoveResult)
					{
						case StudiosActionStatus.Successful:
							actionResults.Add(ActionResult.Successful(studio));
							break;
						case StudiosActionStatus.StudiosDirectoryNotSet:
						case StudiosActionStatus.StudiosDirectoryMissingFromFS:
							actionResults.Add(ActionResult<IPreviewRenderingStudio>.Failed("Failed"));
							break;
					}
				}
				catch (Exception x)
				{
					Log.Error(x, "Error while removing studio");
					// A failure on one studio is recorded and the loop moves on to the rest.
					actionResults.Add(ActionResult<IPreviewRenderingStudio>.Failed(x));
				}
			}
			// All returns true on an empty list, so when no result was recorded, for example with
			// no studios, the failure message is shown.
			if (actionResults.All(r => r.HasFailed))
			{
				mPopupNotificationsQueue.PushErrorNotificationFormat("Removing {0} failed", studiosName);
			}
			else
			{
				mPopupNotificationsQueue.PushNotificationFormat("Removing {0} finished", studiosName);
			}
		}

		/// <summary>
		/// Statuses not handled by the switch push no notification. The edit flow also pushes
		/// nothing here when an exception was thrown, since control jumps to the catch block.
		/// </summary>
		private void PushNotificationsForEditStudio(StudiosActionStatus result)
		{
			switch (result)
			{
				case StudiosActionStatus.Successful:
					mPopupNotificationsQueue.PushNotification("Updating studio successful");
					break;
				case StudiosActionStatus.StudiosDirectoryNotSet:
					mPopupNotificationsQueue.PushWarnNotification("Studios library directory is not set!");
					break;
				case StudiosActionStatus.StudiosDirectoryMissingFromFS:
					mPopupNotificationsQueue.PushWarnNotification(
						"Preview studios folder is missing or not accessible!\n" +
						"Click on the \"SETTINGS\" button to manage.");
					break;
			}
		}

		/// <summary>
		/// This uses the same warning texts as the edit notifications, but switches on the Status
		/// of the add result.
		/// </summary>
		private void PushNotificationForAddStudio(AddStudioResult addStudioResult)
		{
			switch (addStudioResult.Status)
			{
				case StudiosActionStatus.Successful:
					mPopupNotificationsQueue.PushNotification("Adding studio successful");
					break;
				case StudiosActionStatus.StudiosDirectoryNotSet:
					mPopupNotificationsQueue.PushWarnNotification("Studios library directory is not set!");
					break;
				case StudiosActionStatus.StudiosDirectoryMissingFromFS:
					mPopupNotificationsQueue.PushWarnNotification(
						"Preview studios folder is missing or not accessible!\n" +
						"Click on the \"SETTINGS\" button to manage.");
					break;
			}
		}

		private async Task ShowAddOrUpdateStudioFinishedMessageDialogAsync(FilePath studioFilePath)
		{
			var dialogResult = await mMessageDialog.ShowInfoAsync(
					"The preview studio file is now copied into the dedicated folder structure, and\n\n" +
					"Connecter will use it from there when generating previews." +
					"Before using it,\n\n" +
					"make sure that any related external files are discoverable by all " +
					"Connecter instances,\n\n" +
					"by setting their locations and paths in the studio scene.",
					"Open studio folder", "Close").ConfigureAwait(false);
			// Only a Yes result opens the directory that contains the studio file. Any other
			// result just closes the dialog.
			if (dialogResult == MessageDialogResult.Yes)
			{
				WindowsUtils.OpenDirectoryInExplorer(studioFilePath.DirectoryPath);
			}
		}

		private readonly IMessageDialog mMessageDialog;
		private readonly ISettingsDialog mSettingsDialog;
		private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
		private readonly IItemPreviewWithStudioGenerationManager mItemPreviewWithStudioGenerationManager;
	}
}
