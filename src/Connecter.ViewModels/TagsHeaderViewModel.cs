/*
 * Backs the tags panel header: the add-tag command, the toggle between Normal and Pinned view
 * modes, a drop-down menu of tag commands, and the sort controls. The sort choice is split over
 * two linked properties: IsSortingAccordingToName (true for ascending, false for descending, null
 * when not sorting by name) and IsCustomOrdering. Setting either one writes the matching
 * TagsSortMode to the current-state service. Sort mode and view mode are loaded from the settings
 * manager on the fully-initialized message and written back on the shutdown message.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Composition;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.UI;
using Connecter.ViewModels.Tags;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
	[ExportViewModel("TagsHeaderViewModel")]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class TagsHeaderViewModel : BaseViewModel
	{
		public DropDownMenuViewModel DropDownMenuViewModel { get; private set; }

		public TagsTreeViewMode TagsTreeViewMode
		{
			get { return mTagsTreeViewMode; }

			set
			{
				if (mTagsTreeViewMode == value)
				{
					return;
				}

				mTagsTreeViewMode = value;
				OnPropertyChanged("TagsTreeViewMode");
			}
		}

		public DelegateCommand AddTagCommand { get; private set; }

		private void AddTagCommandAction()
		{
			// With exactly one selected tag, the new tag becomes its subtag; with none or several,
			// a root tag is added.
			if (mTagsTreeView.SelectedTags.Count() == 1)
			{
				mTagsTreeView.SelectedTags.First().AddNewSubtag();
			}
			else
			{
				mTagsTreeView.AddNewRootTag();
			}
		}

		public bool? IsSortingAccordingToName
		{
			get
			{
				return mIsSortingAccordingToName;
			}
			set
			{
				// Both the value and HasValue are compared, because null ?? false equals false.
				// For example, null to false passes the first test, but its HasValue differs, so
				// the change goes through.
				if ((mIsSortingAccordingToName ?? false) == (value ?? false)
					&& mIsSortingAccordingToName.HasValue == value.HasValue)
				{
					return;
				}

				mIsSortingAccordingToName = value;
				OnPropertyChanged("IsSortingAccordingToName");
				OnIsSortingAccordingToNameChanged();
			}
		}

		private void OnIsSortingAccordingToNameChanged()
		{
			bool? isSortingAccordingToName = IsSortingAccordingToName;
			// Null means custom ordering owns the sort mode, so the service is left untouched.
			if (!isSortingAccordingToName.HasValue)
			{
				return;
			}

			// Clearing custom ordering does not loop back here, because its changed handler only
			// acts when the value is true.
			IsCustomOrdering = false;

			if (IsSortingAccordingToName.Value)
			{
				mCurrentStateService.TagsSortMode = TagsSortMode.ByNameAscending;
			}
			else
			{
				mCurrentStateService.TagsSortMode = TagsSortMode.ByNameDescending;
			}
		}

		public bool IsCustomOrdering
		{
			get
			{
				return mIsCustomOrdering;
			}
			set
			{
				if (mIsCustomOrdering == value)
				{
					return;
				}

				mIsCustomOrdering = value;
				OnPropertyChanged("IsCustomOrdering");
				OnIsCustomOrderingChanged();
			}
		}

		private void OnIsCustomOrderingChanged()
		{
			if (IsCustomOrdering)
			{
				// Setting the name flag to null returns early in its own handler, so only
				// ByOrderingPriority is written. Turning custom ordering off changes nothing in
				// the service.
				IsSortingAccordingToName = null;
				mCurrentStateService.TagsSortMode = TagsSortMode.ByOrderingPriority;
			}
		}

		public DelegateCommand ToggleTagsTreeViewModeCommand { get; private set; }

		private void ToggleTagsTreeViewModeCommandAction()
		{
			TagsTreeViewMode = TagsTreeViewMode == TagsTreeViewMode.Normal ? TagsTreeViewMode.Pinned : TagsTreeViewMode.Normal;
			// The service gets the new view mode at once; the settings only receive it at
			// shutdown.
			mCurrentStateService.TagsTreeViewMode = TagsTreeViewMode;
		}

		[ImportingConstructor]
		public TagsHeaderViewModel(
			ITagsTreeView tagsTreeView,
			IMessageMediator messageMediator,
			Connecter.ISettingsManager settingsManager,
			ITagsApplicationService tagsApplicationService,
			ICurrentStateService currentStateService)
		{
			mTagsTreeView = tagsTreeView;
			mSettingsManager = settingsManager;
			mCurrentStateService = currentStateService;
			AddTagCommand = new DelegateCommand(AddTagCommandAction);
			ToggleTagsTreeViewModeCommand = new DelegateCommand(ToggleTagsTreeViewModeCommandAction);

			messageMediator.RegisterHandler("ApplicationFullyInitializedMessage", OnApplicationFullyInitializedMessageHandler);
			messageMediator.RegisterHandler("ApplicationIsShuttingDownMessage", OnApplicationIsShuttingDownMessageHandler);

			DropDownMenuViewModel = new DropDownMenuViewModel(
				new SelectAllRootTagsCommand(tagsTreeView),
				new DeselectReselectCommand(tagsTreeView),
				new DeleteSelectedTagsCommand(tagsTreeView),
				new ChangeColorCommand(tagsTreeView, tagsApplicationService),
				new ChangeIconCommand(tagsTreeView, tagsApplicationService));
		}

		private void OnApplicationFullyInitializedMessageHandler()
		{
			// Read configuration data.
			mCurrentStateService.TagsSortMode = mSettingsManager.TagsSortMode;
			mCurrentStateService.TagsTreeViewMode = mSettingsManager.TagsTreeViewMode;

			// These setters write the loaded sort mode back to the service, bringing the
			// checkboxes in line. For ByOrderingPriority, turning custom ordering on also sets the
			// name flag to null.
			IsCustomOrdering = mCurrentStateService.TagsSortMode == TagsSortMode.ByOrderingPriority;

			if (mCurrentStateService.TagsSortMode == TagsSortMode.ByNameAscending)
			{
				IsSortingAccordingToName = true;
			}
			else if (mCurrentStateService.TagsSortMode == TagsSortMode.ByNameDescending)
			{
				IsSortingAccordingToName = false;
			}

			TagsTreeViewMode = mCurrentStateService.TagsTreeViewMode;
		}

		private void OnApplicationIsShuttingDownMessageHandler()
		{
			// A failure to save is logged and swallowed, so shutdown carries on.
			try
			{
				// Save configuration data.
				mSettingsManager.TagsSortMode = mCurrentStateService.TagsSortMode;
				mSettingsManager.TagsTreeViewMode = mCurrentStateService.TagsTreeViewMode;
			}
			catch (Exception error)
			{
				Log.Error(error, "Error while saving settings");
			}
		}

		// Instance variables
		private readonly ITagsTreeView mTagsTreeView;
		private readonly Connecter.ISettingsManager mSettingsManager;
		private readonly ICurrentStateService mCurrentStateService;
		private TagsTreeViewMode mTagsTreeViewMode;

		private bool? mIsSortingAccordingToName;
		private bool mIsCustomOrdering;
	}
}
