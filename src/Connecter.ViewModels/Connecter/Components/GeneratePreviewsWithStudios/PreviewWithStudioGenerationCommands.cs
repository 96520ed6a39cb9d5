/*
 * Holds the commands for the preview-studio generation window, each reading its services and state
 * through a shared PreviewWithStudioGenerationViewModel parent. GENERATE and REMOVE act on the
 * studios selected in the parent's StudiosInternal list. They are enabled only while the parent is
 * not loading and at least one studio is selected, and this is re-evaluated on each property
 * refresh. GET STUDIOS and SETTINGS hide the parent window while their own window or dialog runs,
 * then show it again in a finally block. Each async void Execute catches its own failures and
 * turns them into a popup or dialog, and most also log the exception on a background task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using sybelio.Diagnostics;
using Connecter.Extensibility;
using sybelio;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.ViewModels;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
	/// <summary>
	/// Queues preview generation for the parent's Items against the selected studios, then tells
	/// the user what was queued or why nothing was.
	/// </summary>
	internal class GeneratePreviewsCommand : ViewModelCommand
	{
		#region Parent access [private readonly]

		private readonly PreviewWithStudioGenerationViewModel mParent;

		#endregion

		#region Members [readonly]

		/// <summary>
		/// These accessors read through to the parent on every call, so the command always uses
		/// what the parent holds at that moment rather than a value captured at construction.
		/// </summary>
		private IMessageDialog MessageDialog { get { return mParent.MessageDialog; } }
		private IPopupNotificationsQueue PopupNotificationsQueue { get { return mParent.PopupNotificationsQueue; } }

		private IItemPreviewWithStudioGenerationManager ItemPreviewWithStudioGenerationManager { get { return mParent.ItemPreviewWithStudioGenerationManager; } }
		private IPreviewWithStudioGenerationActionsQueuePresenterService PreviewWithStudioGenerationActionsQueuePresenterService { get { return mParent.PreviewWithStudioGenerationActionsQueuePresenterService; } }
		
		private IEnumerable<IBaseItem> Items { get { return mParent.Items; } }

		private PreviewWithStudioGenerationSettings StudioGenerationSettings { get { return mParent.StudioGenerationSettings; } }

		#endregion


		#region Construction

		public GeneratePreviewsCommand (PreviewWithStudioGenerationViewModel parent, double orderingPriodiry)
			: base ("GENERATE")
		{
			mParent = parent;
			mOrderingPriority = orderingPriodiry;

			// Starts disabled; only OnRefreshProperties turns it on, once loading has finished and
			// a studio is selected.
			mIsEnabled = false;

			Tooltip = "Select one or multiple preview studios and click GENERATE to start the preview generation processes.";

			IconConfiguration = new IconConfiguration (
				"GenerateIconGeometry");
		}

		#endregion


		#region Refresh

		protected override void OnRefreshProperties ()
		{
			IsEnabled = (mParent.IsLoading == false) && mParent.StudiosInternal.Where (s => s.IsSelected).Any ();
		}

		#endregion


		#region Execute [implementation]

		/// <summary>
		/// As an async void method, nothing it throws can reach a caller, which is why every
		/// exception is handled inside.
		/// </summary>
		protected override async void Execute ()
		{
			try
			{
				// ToArray fixes the selection before the await, so selection changes made while
				// the manager runs do not alter the studios it received.
				var studios = mParent.StudiosInternal.Where (s => s.IsSelected).Select (s => s.Studio).ToArray ();

				// Covers a selection cleared between the last refresh and execution; in that case
				// nothing is started and nothing is shown.
				if (studios.Any () == false)
					return;

				StartGeneratePreviewsResult result =
					await ItemPreviewWithStudioGenerationManager.StartGeneratePreviewActionsAsync (Items, studios, StudioGenerationSettings);

				// Matched items win: with 4 matched and 2 non-matched the window closes and a
				// mixed message is pushed. With 0 matched, 3 processed and 3 non-matched, the
				// mismatch warning is shown. With 0 matched, 3 processed and 2 non-matched, no
				// branch applies and nothing is shown.
				if (result.MachedItemsCount > 0)
				{
					// The window closes only when at least one item was queued; otherwise it stays
					// open.
					mParent.CloseWindow ();

					string popupNotificationMessage = GetPopupNotificationWhenTasksAreStarted (result);

					// The SEE DETAILS button's callback opens the generation actions queue view.
					PopupNotificationsQueue.PushNotificationWithButton (
						popupNotificationMessage,
						"SEE DETAILS",
						() => PreviewWithStudioGenerationActionsQueuePresenterService.ShowAsync (), TimeSpan.FromSeconds (3));
				}
				else if (result.AllProcessedItemsCount == result.NonMatchedItemsCount)
				{
					// Only the wording changes, using asset for exactly one processed item and
					// assets for more.
					if (result.AllProcessedItemsCount == 1)
					{
						PopupNotificationsQueue.PushWarnNotification (
							"There is a software mismatch between the studio and asset");
					}
					else
					{
						PopupNotificationsQueue.PushWarnNotification (
							"There is a software mismatch between the studio and assets");
					}
				}
			}
			catch (InsufficientPermissionsWorkspaceAccessException)
			{
				// A workspace permission failure gets the dedicated dialog instead of the generic
				// error popup; the dialog call is not awaited.
				MessageDialog.ShowInsufficientPermissionsAync ();
			}
			catch (Exception ex)
			{
				PopupNotificationsQueue.PushUnexpectedErrorOccured ();
				// Logging is pushed onto a thread-pool task and not awaited, so the handler
				// returns at once.
				Task.Run (() => Log.Error (ex, "Error while executing command"));
			}
		}

		/// <summary>
		/// With zero non-matched items the plain confirmation is used; otherwise the shared message
		/// builder receives both counts, for example 4 matched and 2 not.
		/// </summary>
		private string GetPopupNotificationWhenTasksAreStarted (StartGeneratePreviewsResult result)
		{
			if (result.NonMatchedItemsCount == 0)
				return "Generate preview tasks added to the batch processing queue.";

			return UserNotificationMessages.PreviewsWithStudios.GetSomeStuiosAndAssetsAreNotCompatible (result.MachedItemsCount, result.NonMatchedItemsCount);
		}

		#endregion
	}



	/// <summary>
	/// Opens the window for downloading preview studios from the web, gated by the
	/// add-and-manage-studios permission.
	/// </summary>
	internal class GetStudiosCommand : ViewModelCommand
	{
		#region Parent access [private readonly]

		private readonly PreviewWithStudioGenerationViewModel mParent;

		#endregion

		#region Members [readonly]

		private IMessageDialog MessageDialog { get { return mParent.MessageDialog; } }
		private IPermissionsManager PermissionsManager { get { return mParent.PermissionsManager; } }
		private IGetPreviewStudiosFromWebWindowPresenterService GetPreviewStudiosFromWebWindowPresenterService { get { return mParent.GetPreviewStudiosFromWebWindowPresenterService; } }

		#endregion



		#region Construction

		public GetStudiosCommand (PreviewWithStudioGenerationViewModel parent, double orderingPriodiry)
			: base ("GET STUDIOS")
		{
			mParent = parent;
			mOrderingPriority = orderingPriodiry;

			Tooltip = "Download studio scenes ready-to-use for great and hassle-free asset previews.";

			IconConfiguration = new IconConfiguration (
				"CloudDownloadIconGeometry");
		}

		#endregion



		#region Execute [implementation]

		protected override async void Execute ()
		{
			// The permission check runs before the window is hidden, so a refused user sees the
			// dialog while this window is still visible.
			if (PermissionsManager.HasPermissionsFor (ItemPermissions.GenerateCustomPreviews.AddAndManagePreviewStudios) == false)
			{
				MessageDialog.ShowInsufficientPermissionsAync ();
				return;
			}

			mParent.HideWindow ();

			try
			{
				await GetPreviewStudiosFromWebWindowPresenterService.ShowAsync ();
			}
			catch (Exception ex)
			{
				mParent.PopupNotificationsQueue.PushUnexpectedErrorOccured ();
				Task.Run (() => Log.Error (ex, "Error while executing command"));
			}
			finally
			{
				// Runs whether ShowAsync completed or threw, so the hidden window is always
				// brought back.
				mParent.ShowWindow ();
			}
		}

		#endregion
	}



	/// <summary>
	/// Also serves as the settings list passed to the dialog, so the dialog edits exactly the
	/// objects returned by Objects.
	/// </summary>
	internal class ManageSettingsCommand : ViewModelCommand, IObjectWithSettingsList
	{
		#region Parent access [private readonly]

		private readonly PreviewWithStudioGenerationViewModel mParent;

		#endregion

		#region Members [readonly]

		private PreviewWithStudioGenerationSettings StudioGenerationSettings { get { return mParent.StudioGenerationSettings; } }

		private IMessageDialog MessageDialog { get { return mParent.MessageDialog; } }
		private ISettingsDialog SettingsDialog { get { return mParent.SettingsDialog; } }
		private IPermissionsManager PermissionsManager { get { return mParent.PermissionsManager; } }
		private IPopupNotificationsQueue PopupNotificationsQueue { get { return mParent.PopupNotificationsQueue; } }

		private IItemPreviewWithStudioGenerationManager ItemPreviewWithStudioGenerationManager { get { return mParent.ItemPreviewWithStudioGenerationManager; } }
		private IItemPreviewWithStudioGenerationSettingsProvider ItemPreviewWithStudioGenerationSettingsProvider { get { return mParent.ItemPreviewWithStudioGenerationSettingsProvider; } }

		/// <summary>
		/// A local copy of the manager's studios folder that the dialog edits; on SAVE it is
		/// compared with the manager's value.
		/// </summary>
		private readonly StudioLibraryDirectorySetting mStudioLibraryDirectorySetting;

		#endregion

		#region IObjectWithSettingsList [implementation]

		public IEnumerable<IObjectWithSettings> Objects
		{
			// A new array on each read, with the folder setting first and the generation settings
			// second.
			get { return new IObjectWithSettings[] { mStudioLibraryDirectorySetting, StudioGenerationSettings }; }
		}

		#endregion



		#region Construction

		public ManageSettingsCommand (PreviewWithStudioGenerationViewModel parent, double orderingPriority)
			: base ("SETTINGS")
		{
			mParent = parent;
			mOrderingPriority = orderingPriority;

			mStudioLibraryDirectorySetting = new StudioLibraryDirectorySetting ();

			IconConfiguration = new IconConfiguration (
				"SettingsIconGeometry");

			// The copy is seeded from the manager and kept current through the change event;
			// OnDispose removes the subscription.
			mStudioLibraryDirectorySetting.StudioLibraryDirectory = ItemPreviewWithStudioGenerationManager.StudiosDirectoryPath;
			ItemPreviewWithStudioGenerationManager.StudiosLibraryDirectoryChanged += OnStudiosLibraryDirectoryChangedEventHandler;
		}

		#endregion


		#region Execute [implementation]

		protected override async void Execute ()
		{
			mParent.HideWindow ();

			try
			{
				var options = new SettingsDialogOptions ("SETTINGS", "SettingsIconGeometry", this);
				options.OKButtonCaption = "SAVE";
				options.CancelButtonCaption = "CANCEL";
				options.ShowHelpPageAndFeedbackFooter = true;

				var settingsDialogResult = await SettingsDialog.ShowDialogAsync (options);

				if (settingsDialogResult.UserChoice == DialogUserChoice.OK)
				{
					// A change is applied only when the edited folder differs from the manager's
					// and the user holds the folder permission.
					if (ItemPreviewWithStudioGenerationManager.StudiosDirectoryPath != mStudioLibraryDirectorySetting.StudioLibraryDirectory)
					{
						if (PermissionsManager.HasPermissionsFor (ItemPermissions.GenerateCustomPreviews.ManagePreviewStudiosFolder) == true)
						{
							await ItemPreviewWithStudioGenerationManager.ChangeStudioDirectoryPathAsync (mStudioLibraryDirectorySetting.StudioLibraryDirectory);
						}
						else
						{
							// Without permission the edited copy is reset to the manager's path
							// before the error, so the next dialog does not show an unsaved
							// folder.
							mStudioLibraryDirectorySetting.StudioLibraryDirectory = ItemPreviewWithStudioGenerationManager.StudiosDirectoryPath;
							await MessageDialog.ShowErrorAsync ("You don't have permissions to update the workspace studios folder");
						}
					}

					// Generation settings are handed to the provider on every SAVE, even when a
					// folder change was refused.
					ItemPreviewWithStudioGenerationSettingsProvider.PreviewWithStudioGenerationSettings = StudioGenerationSettings;
				}
			}
			catch (Exception ex)
			{
				// Unlike the other commands, this one logs synchronously.
				Log.Error (ex, "Error while managing settings");
				PopupNotificationsQueue.PushUnexpectedErrorOccured ();
			}
			finally
			{
				mParent.ShowWindow ();
			}
		}

		/// <summary>
		/// The event argument is not used; the copy is re-read from the manager's current property.
		/// </summary>
		private void OnStudiosLibraryDirectoryChangedEventHandler (object sender, SingleValueEventArgs<DirectoryPath> e)
		{
			mStudioLibraryDirectorySetting.StudioLibraryDirectory = ItemPreviewWithStudioGenerationManager.StudiosDirectoryPath;
		}

		protected override void OnDispose ()
		{
			base.OnDispose ();
			// Removing the handler stops the manager from holding and calling into a disposed
			// command.
			ItemPreviewWithStudioGenerationManager.StudiosLibraryDirectoryChanged -= OnStudiosLibraryDirectoryChangedEventHandler;
		}

		#endregion
	}

	/// <summary>
	/// Wraps the studios folder as a single property so the settings dialog can edit it next to the
	/// generation settings.
	/// </summary>
	internal class StudioLibraryDirectorySetting : IObjectWithSettings
	{
		/// <summary>
		/// The descriptor attribute supplies the Studios folder caption and a numeric value for the
		/// settings UI.
		/// </summary>
		[DynamicAttributeDescriptor("Studios folder", 1d)]
		public DirectoryPath StudioLibraryDirectory
		{
			get;
			set;
		}
	}



	/// <summary>
	/// Removes the selected studios through the application service, gated by the
	/// add-and-manage-studios permission.
	/// </summary>
	internal class RemoveStudiosCommand : ViewModelCommand
	{
		#region Parent access [private readonly]

		private readonly PreviewWithStudioGenerationViewModel mParent;

		#endregion

		#region Members [readonly]

		private IMessageDialog MessageDialog { get { return mParent.MessageDialog; } }
		private IPermissionsManager PermissionsManager { get { return mParent.PermissionsManager; } }
		private IPopupNotificationsQueue PopupNotificationsQueue { get { return mParent.PopupNotificationsQueue; } }

		private IPreviewStudiosApplicationService PreviewStudiosApplicationService { get { return mParent.PreviewStudiosApplicationService; } }

		#endregion



		#region Construction

		public RemoveStudiosCommand (PreviewWithStudioGenerationViewModel parent, double orderingPriodiry)
			: base ("REMOVE")
		{
			mParent = parent;
			mOrderingPriority = orderingPriodiry;

			mIsEnabled = false;

			IconConfiguration = new IconConfiguration (
				"CloseIconBigGeometry");
		}
		#endregion


		#region Refresh

		protected override void OnRefreshProperties ()
		{
			IsEnabled = (mParent.IsLoading == false) && mParent.StudiosInternal.Where (s => s.IsSelected).Any ();
		}

		#endregion


		#region Execute [implementation]

		protected override async void Execute ()
		{
			try
			{
				// Unlike GetStudiosCommand, the permission check sits inside the try, so a failure
				// during the check also ends in the error popup.
				if (PermissionsManager.HasPermissionsFor (ItemPermissions.GenerateCustomPreviews.AddAndManagePreviewStudios) == false)
				{
					MessageDialog.ShowInsufficientPermissionsAync ();
					return;
				}

				// The selection is fixed into an array before the await, just as in
				// GeneratePreviewsCommand.
				IPreviewRenderingStudio[] studioItemsToRemove = mParent.StudiosInternal.Where (s => s.IsSelected).Select (s => s.Studio).ToArray ();

				if (studioItemsToRemove.Any () == false)
					return;

				// Removal is delegated entirely; this command does not change StudiosInternal
				// itself.
				await PreviewStudiosApplicationService.RemoveStudiosAsync (studioItemsToRemove);
			}
			catch (Exception ex)
			{
				PopupNotificationsQueue.PushUnexpectedErrorOccured ();
				Task.Run (() => Log.Error (ex, "Error while eecuting command"));
			}
		}

		#endregion
	}



}
