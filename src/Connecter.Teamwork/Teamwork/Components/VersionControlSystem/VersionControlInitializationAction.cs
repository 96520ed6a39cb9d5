/*
 * Runs once at startup to bring up version control and then hook its commands into the item, tag
 * and repository context menus and into item action execution. ExecuteAsync starts Initialize
 * without awaiting it, so startup can move on before initialization finishes. Initialize awaits
 * version control initialization and then branches on the resulting status: Available registers a
 * full command group (or only a setup command when version control is not enabled), and
 * NoPermissions registers a command that reports the lack of permissions. The execution policy is
 * registered whenever the workspace is supported, whatever the status.
 */
using Connecter.Extensibility;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Services;
using Connecter.Model.Items;
using Connecter.Model.Tags;
using Connecter.Web;
using Connecter.Model.Repositories;
using sybelio.Diagnostics;
using Connecter.UI.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
	/// <summary>
	/// NonShared gives each import a new instance, and the export lets the startup pipeline
	/// discover this class as an IStartupAction.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export(typeof(IStartupAction))]
	internal class VersionControlInitializationAction : IStartupAction
	{
		#region Private Fields

		private readonly IItemsManager					mItemsManager;
		private readonly IMessageDialog					mMessageDialog;
		private readonly IItemTypeSystem				mItemTypeSystem;
		private readonly ISettingsManager				mSettingsManager;
		private readonly ITextInputDialog				mTextInputDialog;
		/// <summary>
		/// The concrete version control system shared by every command and the policy built here;
		/// its Status and IsEnabled are read only after InitializeAsync has been awaited.
		/// </summary>
		private readonly VersionControlSystem			mVersionControlSystem;
		private readonly ITagsContextMenuService		mTagsContextMenuService;
		private readonly IPopupNotificationsQueue		mPopupNotificationsQueue;
		private readonly IItemsContextMenuService		mItemsContextMenuService;
		private readonly ICataloguedItemsContainer		mCataloguedItemsContainer;
		private readonly IRootRepositoriesContainer		mRootRepositoriesContainer;
		private readonly IItemsActionExecutionManager	mItemsActionExecutionManager;
		private readonly IRepositoriesContextMenuService	mRepositoriesContextMenuService;

		private readonly IVersionHistoryPresenterService			mVersionHistoryPresenterService;
		private readonly IAddNewVersionDialogPresenterService		mAddNewVersionDialogPresenterService;
		private readonly IVersionControlSyncQueuePresenterService	mVersionControlSyncQueuePresenter;
		private readonly ILoadingDialogPresenterService				mLoadingDialogPresenterService;
		private readonly IVersionWorkflowsPresenterService			mVersionWorkflowsPresenterService;
		private readonly IWorkflowsOnMultipleVersionsPresenterService mWorkflowsOnMultipleVersionsPresenterService;

		#endregion

		#region Public Properties

		/// <summary>
		/// Uses the largest possible double, so no other startup action can have a higher ordering
		/// value.
		/// </summary>
		public double OrderingPriority => double.MaxValue;

		#endregion

		#region Constructors

		/// <summary>
		/// The container supplies every dependency here; the constructor only stores them so the
		/// commands and the policy can be built after initialization.
		/// </summary>
		[ImportingConstructor]
		public VersionControlInitializationAction(
			IItemsManager					itemsManager,
			IItemTypeSystem					itemTypeSystem,
			ISettingsManager				settingsManager,
			IMessageDialog					messageDialog,
			ITextInputDialog				textInputDialog,
			VersionControlSystem			versionControlSystem,
			ITagsContextMenuService			tagsContextMenuService,
			IItemsContextMenuService		itemsContextMenuService,
			IPopupNotificationsQueue		popupNotificationsQueue,
			ICataloguedItemsContainer		cataloguedItemsContainer,
			IItemsActionExecutionManager	itemsActionExecutionManager,
			IRepositoriesContextMenuService	repositoriesContextMenuService,

			IVersionHistoryPresenterService				versionHistoryPresenterService,
			IAddNewVersionDialogPresenterService		addNewVersionDialogPresenterService,
			IVersionControlSyncQueuePresenterService	versionControlSyncQueuePresenter,
			ILoadingDialogPresenterService				loadingDialogPresenterService,
			IVersionWorkflowsPresenterService			versionWorkflowsPresenterService,
			IRootRepositoriesContainer					rootRepositoriesContainer,
			IWorkflowsOnMultipleVersionsPresenterService workflowsOnMultipleVersionsPresenterService
			)
		{
			mItemsManager				= itemsManager;
			mItemTypeSystem				= itemTypeSystem;
			mSettingsManager			= settingsManager;
			mMessageDialog				= messageDialog;
			mTextInputDialog			= textInputDialog;
			mVersionControlSystem		= versionControlSystem;
			mTagsContextMenuService		= tagsContextMenuService;
			mPopupNotificationsQueue	= popupNotificationsQueue;
			mItemsContextMenuService	= itemsContextMenuService;
			mCataloguedItemsContainer	= cataloguedItemsContainer;
			mItemsActionExecutionManager	= itemsActionExecutionManager;
			mRepositoriesContextMenuService	= repositoriesContextMenuService;

			mVersionHistoryPresenterService				= versionHistoryPresenterService;
			mAddNewVersionDialogPresenterService		= addNewVersionDialogPresenterService;
			mVersionControlSyncQueuePresenter			= versionControlSyncQueuePresenter;
			mLoadingDialogPresenterService				= loadingDialogPresenterService;
			mVersionWorkflowsPresenterService			= versionWorkflowsPresenterService;
			mRootRepositoriesContainer					= rootRepositoriesContainer;
			mWorkflowsOnMultipleVersionsPresenterService = workflowsOnMultipleVersionsPresenterService;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Initialize is async void, so the returned task completes once Initialize reaches its
		/// first await that does not finish at once, and exceptions from Initialize never reach
		/// this task.
		/// </summary>
		public async Task ExecuteAsync()
		{
			Initialize();
		}


		#endregion

		#region Private Methods

		private async void Initialize()
		{
			// In an unsupported workspace nothing is registered, not even the execution policy.
			if (mVersionControlSystem.IsSupportedForCurrentWorkspace)
			{
				// Because of ConfigureAwait(false), everything after this await, including all
				// registrations, may continue on a thread pool thread.
				await InitializeVersionControlAsync().ConfigureAwait(false);

				// Initialization failures are only logged, so Status is read even after a failed
				// initialization; any status other than the two handled here registers no menu
				// commands.
				switch (mVersionControlSystem.Status)
				{
					case VersionControlSystemStatus.Available:
						RegisterContextMenuCommands();
						break;

					case VersionControlSystemStatus.NoPermissions:				
						RegisterContextMenuCommandsForNoPermissions();
						break;
				}

				// Runs for every status, including ones that registered no menu commands.
				RegisterItemsActionExecutionPolicies();
			}
		}

		private async Task InitializeVersionControlAsync()
		{
			try
			{
				// Catching here keeps a failed initialization from stopping Initialize before it
				// reads Status and registers the policy.
				await mVersionControlSystem.InitializeAsync().ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while initializng version control");
			}
		}

		/// <summary>
		/// Being async void, this returns to Initialize at its first incomplete await, so policy
		/// registration may happen before these commands are registered.
		/// </summary>
		private async void RegisterContextMenuCommandsForNoPermissions()
		{
			try
			{
				// Each of the three menus gets its own command instance, told apart only by the
				// menu type passed to it.
				await mItemsContextMenuService.RegisterCommandAsync(
					new VCSNoPermissionsContextMenuCommand(mMessageDialog, ElementType.Emtpy)).ConfigureAwait(false);

				await mTagsContextMenuService.RegisterCommandAsync(
					new VCSNoPermissionsContextMenuCommand(mMessageDialog, TagsContxtMenuCommandTypes.VersionControl)).ConfigureAwait(false);

				await mRepositoriesContextMenuService.RegisterCommandAsync(
					new VCSNoPermissionsContextMenuCommand(mMessageDialog, RepositoriesContextMenuCommandTypes.VersionControl)).ConfigureAwait(false);
			}
			catch(Exception ex)
			{
				Log.Error(ex, "Error while registering context menu commands");
			}
		}

		private async void RegisterContextMenuCommands()
		{
			try
			{
				IEnumerable<IItemsContextMenuCommand> commands;
				// IsEnabled chooses between the six working commands and a single setup command,
				// so a disabled system still shows a version control entry.
				if (mVersionControlSystem.IsEnabled)
				{
					commands = new IItemsContextMenuCommand[]
					{
						new AddNewVersionItemsContextMenuCommand(
							mItemsManager, mItemTypeSystem,
							mMessageDialog, mSettingsManager,
							mVersionControlSystem, mPopupNotificationsQueue,
							mLoadingDialogPresenterService,
							mAddNewVersionDialogPresenterService),
						new VersionHistoryItemsContextMenuCommand(
							mMessageDialog, mVersionControlSystem, mVersionHistoryPresenterService),
						new UpdateToLatetsVersionItemsContextMenuCommand(
							mMessageDialog, mVersionControlSystem, mPopupNotificationsQueue, mCataloguedItemsContainer, mLoadingDialogPresenterService),
						new ShowWorkflowsItemsContextMenuCommand(
							mMessageDialog, mVersionControlSystem, mVersionWorkflowsPresenterService, mWorkflowsOnMultipleVersionsPresenterService
							),
						new RemoveFromVersionControlItemsContextMenuCommand(
							mMessageDialog, mVersionControlSystem, mPopupNotificationsQueue, mCataloguedItemsContainer),
						new OpenSyncQueueItemsContextMenuCommand(mVersionControlSyncQueuePresenter),
					};
				}
				else
				{
					commands = new IItemsContextMenuCommand[]
					{
						new SetupVersionControlItemsContextMenuCommand(),
					};
				}

				// All three groups wrap the same command array, so the item, tag and repository
				// menus share the same command instances.
				await mItemsContextMenuService.RegisterCommandAsync(
					new VCSItemsContextMenuCommandGroup(
						commands, ElementType.Emtpy)).ConfigureAwait(false);

				await mTagsContextMenuService.RegisterCommandAsync(
					new VCSItemsContextMenuCommandGroup(
						commands, TagsContxtMenuCommandTypes.VersionControl)).ConfigureAwait(false);

				await mRepositoriesContextMenuService.RegisterCommandAsync(
					new VCSItemsContextMenuCommandGroup(
						commands, RepositoriesContextMenuCommandTypes.VersionControl)).ConfigureAwait(false);
			}
			catch(Exception ex)
			{
				Log.Error(ex, "Error while registering context menu commands");
			}
		}

		private void RegisterItemsActionExecutionPolicies()
		{
			// The policy receives the version control system and the root repositories container
			// and is registered with the items action execution manager.
			mItemsActionExecutionManager.RegisterPolicyAsync(
				new VersionItemsActionExecutionPolicy(mVersionControlSystem, mRootRepositoriesContainer));
		}
		#endregion
	}
}
