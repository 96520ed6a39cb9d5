/*
 * Holds the application's shared navigation state. That state covers the selected repository or
 * web product, the web category, and the tags, statuses and collections selections. It also covers
 * the isolated, stacked or referenced item set and the search modes for repositories, items, web
 * products and tags. Setting one source of items clears the competing ones, so a non-null
 * repository, a web product, a non-empty selection or a non-empty item set pushes the others out.
 * Compound changes are wrapped in Begin and Commit calls on an AtomicChangeHelper. When a change
 * commits, the service takes a CurrentStateServiceAtomicState snapshot, recomputes ItemsSupplyType
 * and raises CurrentAtomicStateChanged. Snapshots can be compared with the live state or applied
 * back, and a few values are loaded from settings at startup and saved at shutdown.
 */
using Connecter.Composition;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Model.BusinessObjects;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.Services;
using sybelio;
using sybelio.Diagnostics;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Collections.Immutable;

namespace Connecter.Model {
	[PartCreationPolicy(CreationPolicy.Shared)]
	[ExportService(ServiceType.Runtime, typeof (ICurrentStateService))]
	class CurrentStateService : DispatcherObjectBase<ICurrentStateService>, ICurrentStateService {

		/// <summary>
		/// Upper bound on RecentRepositoryPaths; UpdateRecentRepositoryPaths drops the oldest entry
		/// (index 0) once the list grows past this count.
		/// </summary>
		private const int MaxRecentRepositoriesCount = 20;
		/// <summary>
		/// Setting key for the last selected web category, read from and written to the active web
		/// products workspace's settings provider.
		/// </summary>
		private const ushort LastActiveCategoryIDSettingKey = 4003;
		/// <summary>
		/// Setting key for the recent repository paths, stored as JSON in the active workspace's
		/// settings provider.
		/// </summary>
		private const ushort RecentRepositoryPathsSettingKey = 2007;

		[ImportingConstructor]
		public CurrentStateService(
			IMessageMediator messageMediator,
			ISettingsManager settingsManager,
			IDispatcherService dispatcherService,
			IItemsSelection itemsSelection
		) : base(dispatcherService) {
			mTagsTreeViewMode = TagsTreeViewMode.Normal; // make sure to set before committing any changes
			mSettingsManager = settingsManager;
			mStateData = new StateData();
			// The helper receives the two callbacks that raise CurrentAtomicStateChangeStarted and
			// CurrentAtomicStateChanged, so every Begin/Commit pair below can end in one snapshot
			// and one notification.
			mAtomicChangeHelper = new AtomicChangeHelper(OnAtomicChangeHelperChangeStarted, OnAtomicChangeHelperChangeCommitted);
			// Starts at -1, the same value LoadLastActiveWebCategoryID falls back to when no
			// setting is stored.
			mSelectedWebCategoryID = -1L;
			ItemsSelection = itemsSelection;
			var tagsSelection = new TagsSelection();
			// Each selection's Changing event opens an atomic change and its after-changed event
			// commits it, so a selection edit and the clearing it triggers land in a single atomic
			// change.
			tagsSelection.SelectedTagsChanging += OnTagsSelectionChangingEventHandler;
			tagsSelection.AfterSelectedTagsChangedRaised += OnTagsSelectionAfterSelectedTagsChangedEventHandler;
			TagsSelection = tagsSelection;
			StatusesSelection = new Selection<Status>();
			CollectionsSelection = new Selection<IItemsCollection>();
			StatusesSelection.Changing += OnStatusesSelectionChangingEventHandler;
			StatusesSelection.AfterChangedRaised += OnStatusesSelectionAfterChangedRaisedEventHandler;
			CollectionsSelection.Changing += OnCollectionsSelectionChangingEventHandler;
			CollectionsSelection.AfterChangedRaised += OnCollectionsSelectionAfterChangedRaisedEventHandler;
			mCurrentItemPaths = new HashSet<FilePath>();
			// Until the first commit, CurrentAtomicStateChangeStarted reports this empty snapshot
			// as the previous state.
			mCurrentAtomicState = CurrentStateServiceAtomicState.Empty;
			// The initialization message loads persisted values and the shutdown message saves
			// them; neither handler runs before these registrations.
			messageMediator.RegisterHandler(
				"ApplicationFullyInitializedMessage",
				OnApplicationFullyInitializedMessageHandler
			);
			messageMediator.RegisterHandler(
				"ApplicationIsShuttingDownMessage",
				OnApplicationIsShuttingDownMessageHandler
			);
		}


		private readonly ISettingsManager mSettingsManager;
		private readonly AtomicChangeHelper mAtomicChangeHelper;
		/// <summary>
		/// Last committed snapshot; it is replaced only in OnAtomicChangeHelperChangeCommitted.
		/// </summary>
		private ICurrentStateServiceAtomicState mCurrentAtomicState;


		#region SelectedRepository

		IRepository mSelectedRepository;

		public IRepository SelectedRepository {
			get {
				return mSelectedRepository;
			}
			// The assignment and all side effects run inside one atomic change. Clearing the
			// repository during a repository-scoped search leaves that search without a scope, so
			// the search is exited to Normal without restoring saved state.
			set {
				if (EqualityComparer<IRepository>.Default.Equals(mSelectedRepository, value)) {
					return;
				}
				mAtomicChangeHelper.Begin();
				var oldvalue = mSelectedRepository;
				mSelectedRepository = value;
				if (mSelectedRepository == null && ItemsMode == ItemsSupplyMode.SearchInSelectedFolder) {
					ExitItemsSearchModeCore(ItemsSupplyMode.Normal, false);
				}
				OnSelectedRepositoryChanged(oldvalue, mSelectedRepository);
				mAtomicChangeHelper.Commit();
			}
		}

		#endregion


		#region SelectedWebProduct

		IWebProduct mSelectedWebProduct;

		public IWebProduct SelectedWebProduct {
			get {
				return mSelectedWebProduct;
			}

			// No Begin/Commit here; OnSelectedWebProductChanged brackets its own side effects.
			set {
				if (Object.Equals(mSelectedWebProduct, value)) {
					return;
				}

				var oldvalue = mSelectedWebProduct;
				mSelectedWebProduct = value;
				OnSelectedWebProductChanged(oldvalue, value);
			}
		}
		#endregion


		#region SelectedWebCategoryID

		long mSelectedWebCategoryID;

		public long SelectedWebCategoryID {
			get {
				return mSelectedWebCategoryID;
			}
			// Only raises SelectedWebCategoryChanged; the category is not part of the atomic
			// snapshot and opens no atomic change.
			set {
				if (mSelectedWebCategoryID == value) {
					return;
				}

				long oldvalue = mSelectedWebCategoryID;
				mSelectedWebCategoryID = value;
				OnSelectedWebCategoryChanged(oldvalue, value);
			}
		}
		#endregion


		#region Modes

		SupplyMode mRepositoriesMode;

		public SupplyMode RepositoriesMode {
			get {
				return mRepositoriesMode;
			}
			// The mode setters are private, so modes change only through the Enter/Exit methods
			// and the view-mode helpers, and each real change raises its ModeChanged event.
			private set {
				if (mRepositoriesMode == value) {
					return;
				}

				SupplyMode oldValue = mRepositoriesMode;
				mRepositoriesMode = value;
				OnRepositoriesModeChanged(oldValue, value);
			}
		}


		ItemsSupplyMode mItemsMode;

		public ItemsSupplyMode ItemsMode {
			get {
				return mItemsMode;
			}
			private set {
				if (mItemsMode == value) {
					return;
				}

				ItemsSupplyMode oldValue = mItemsMode;
				mItemsMode = value;
				OnItemsModeChanged(oldValue, value);
			}
		}


		SupplyMode mWebProductsMode;

		public SupplyMode WebProductsMode {
			get {
				return mWebProductsMode;
			}
			private set {
				if (mWebProductsMode == value) {
					return;
				}

				SupplyMode oldValue = mWebProductsMode;
				mWebProductsMode = value;
				OnWebProductsModeChanged(oldValue, value);
			}
		}

		#endregion


		/// <summary>
		/// The set is cleared and refilled in place, so CurrentItemPaths exposes live contents;
		/// callers and snapshots that need a stable copy must materialize it, as the snapshot
		/// constructor does with ToArray. Being a HashSet, duplicate paths collapse and enumeration
		/// order is the set's own.
		/// </summary>
		readonly HashSet<FilePath> mCurrentItemPaths;
		public IEnumerable<FilePath> CurrentItemPaths => mCurrentItemPaths;

		/// <summary>
		/// Replaced wholesale on every change and never mutated, so a reference handed out through
		/// CurrentItems keeps showing the items of that moment.
		/// </summary>
		ImmutableArray<IBaseItem> mCurrentItems = ImmutableArray<IBaseItem>.Empty;
		public IEnumerable<IBaseItem> CurrentItems => mCurrentItems;

		public IItemsSelection ItemsSelection {
			get;
			private set;
		}

		public ITagsSelection TagsSelection {
			get;
			private set;
		}

		public ISelection<Status> StatusesSelection {
			get;
			private set;
		}


		public ISelection<IItemsCollection> CollectionsSelection {
			get;
			private set;
		}


		#region SelectedRepository

		string mRepositoriesSearchString = String.Empty;

		public string RepositoriesSearchString => mRepositoriesSearchString;

		/// <summary>
		/// Null or empty strings are ignored. A new string while already in Search updates the
		/// string and raises RepositoriesSearchModeEntered again, but RepositoriesModeChanged does
		/// not fire because the mode is unchanged.
		/// </summary>
		public void EnterRepositoriesSearchMode(string searchString) {
			if (String.IsNullOrEmpty(searchString)) {
				return;
			}

			mRepositoriesSearchString = searchString;
			RepositoriesMode = SupplyMode.Search;
			OnRepositoriesSearchModeEntered();
		}

		/// <summary>
		/// Does nothing when already Normal, so the exited event fires only after a real search.
		/// </summary>
		public void ExitRepositoriesSearchMode() {
			if (RepositoriesMode == SupplyMode.Normal) {
				return;
			}

			mRepositoriesSearchString = String.Empty;
			RepositoriesMode = SupplyMode.Normal;
			OnRepositoriesSearchModeExited();
		}

		void OnRepositoriesSearchModeEntered() {
			RepositoriesSearchModeEntered?.Invoke(this, EventArgs.Empty);
		}

		void OnRepositoriesSearchModeExited() {
			RepositoriesSearchModeExited?.Invoke(this, EventArgs.Empty);
		}

		#endregion


		#region Stacking
		StackingSettings mStackingSettings = StackingSettings.Default;
		public StackingSettings StackingSettings {
			get {
				return mStackingSettings;
			}
			// Null is rejected silently, so the property is never null. Equality uses the ==
			// operator of StackingSettings.
			set {
				if (value == null) {
					return;
				}

				if (mStackingSettings == value) {
					return;
				}
				var oldValue = mStackingSettings;
				mStackingSettings = value;
				OnStackingSettingsChanged(oldValue, value);
			}
		}

		/// <summary>
		/// Both branches return whether SetCurrentItemPathsCore changed anything, i.e. true only
		/// when the path set or the mode differs from the current one.
		/// </summary>
		public bool EnterStackViewItemsMode(IEnumerable<FilePath> itemPaths) {
			if (ItemsMode == ItemsSupplyMode.StackView) {
				return SetCurrentItemPathsCore(itemPaths, ItemsSupplyMode.StackView);
			}
			if (SetCurrentItemPathsCore(itemPaths, ItemsSupplyMode.StackView)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only leaves StackView; the paths are emptied and the mode becomes Normal in one atomic
		/// change.
		/// </summary>
		public void ExitStackViewItemsMode() {
			if (ItemsMode != ItemsSupplyMode.StackView) {
				return;
			}
			SetCurrentItemPathsCore(Enumerable.Empty<FilePath>(), ItemsSupplyMode.Normal);
		}

		void OnStackingSettingsChanged(StackingSettings oldValue, StackingSettings newValue) {
			StackingSettingsChanged?.Invoke(this, new OldNewValueEventArgs<StackingSettings>(oldValue, newValue));
		}

		#endregion


		#region References
		/// <summary>
		/// Returns true only when the item list or the mode actually changed, as decided by
		/// SetCurrentItemsCore.
		/// </summary>
		public bool EnterReferencesViewItemsMode(IEnumerable<IBaseItem> items) {
			if (ItemsMode == ItemsSupplyMode.ReferencesView) {
				return SetCurrentItemsCore(items, ItemsSupplyMode.ReferencesView);
			}
			if (SetCurrentItemsCore(items, ItemsSupplyMode.ReferencesView)) {
				return true;
			}
			return false;
		}

		public void ExitReferencesViewItemsMode() {
			if (ItemsMode != ItemsSupplyMode.ReferencesView) {
				return;
			}
			SetCurrentItemsCore(Enumerable.Empty<IBaseItem>(), ItemsSupplyMode.Normal);
		}

		/// <summary>
		/// Returns false for a no-op: both lists empty with the mode unchanged, or a non-empty new
		/// list equal in order to the current one with the mode unchanged. A non-empty current list
		/// with an empty new list always proceeds, which is how the exit methods clear it. newItems
		/// is enumerated several times, so it should be a materialized collection.
		/// </summary>
		bool SetCurrentItemsCore(IEnumerable<IBaseItem> newItems, ItemsSupplyMode mode) {
			if (mCurrentItems.IsEmpty()) {
				if (newItems.IsEmpty() && ItemsMode == mode) {
					return false;
				}
			} else if (newItems.Any() && ItemsMode == mode && mCurrentItems.SequenceEqual(newItems)) {
				return false;
			}
			ImmutableArray<IBaseItem> oldValue = mCurrentItems;
			mAtomicChangeHelper.Begin();
			mCurrentItems = newItems.ToImmutableArray();
			// The mode is set before OnCurrentItemsChanged so the calls it makes see the new mode
			// and treat the items as already current.
			ItemsMode = mode;
			OnCurrentItemsChanged(oldValue, mCurrentItems, mode);
			mAtomicChangeHelper.Commit();
			return true;
		}

		/// <summary>
		/// A non-empty item list becomes the only source of items: repository, web product and
		/// selections are cleared and any item paths emptied. ExitItemsSearchModeCore acts only if
		/// mode itself counts as a search mode, since ItemsMode already equals mode. An empty list
		/// skips all of this, which stops SetCurrentItemsCore and SetCurrentItemPathsCore from
		/// calling each other back and forth.
		/// </summary>
		void OnCurrentItemsChanged(IEnumerable<IBaseItem> oldValue, IEnumerable<IBaseItem> newValue, ItemsSupplyMode mode) {
			mAtomicChangeHelper.Begin();
			if (newValue.Any()) {
				SelectedWebProduct = null;
				SelectedRepository = null;
				ClearSelections();
				ExitItemsSearchModeCore(mode, false);
				// Passing the same mode means this only empties the paths; with the paths already
				// empty it returns false without another notification.
				SetCurrentItemPathsCore(Enumerable.Empty<FilePath>(), mode);
			}
			CurrentItemsChanged?.Invoke(this, new OldNewValueEventArgs<IEnumerable<IBaseItem>>(oldValue, newValue));
			mAtomicChangeHelper.Commit();
		}

		#endregion


		#region ItemsSearch

		string mItemsSearchString = String.Empty;

		/// <summary>Gets the current items search string.</summary>
		public string ItemsSearchString => mItemsSearchString;

		/// <summary>Options for the items search.</summary>
		public ItemsSearchOptions ItemsSearchOptions {
			get {
				return mItemsSearchOptions;
			}
			set {
				// Null is ignored; setting new options raises no event and opens no atomic change.
				if (value == null) {
					return;
				}

				mItemsSearchOptions = value;
			}
		}
		ItemsSearchOptions mItemsSearchOptions = new ItemsSearchOptions();


		/// <summary>
		/// The current repository, tags, statuses and web product are saved before anything is
		/// cleared, so ExitItemsSearchMode can restore them. The search string is stored before
		/// Begin, so listeners reacting to the mode change already see it.
		/// </summary>
		public void EnterItemsSearchMode(string searchString, ItemsSupplyMode seachMode) {
			if (!CanEnterSearchMode(searchString, seachMode)) {
				return;
			}

			mStateData.Save(this);
			mItemsSearchString = searchString;
			mAtomicChangeHelper.Begin();
			// The new mode is set first, so that clearing the repository below is not taken for
			// the end of a repository-scoped search, whose exit would drop the saved state.
			ItemsMode = seachMode;
			// Only a search in the selected folder keeps the repository, because that search is
			// scoped to it.
			if (seachMode != ItemsSupplyMode.SearchInSelectedFolder) {
				SelectedRepository = null;
			}
			// Both selected-tags modes keep the tag selection as their scope; every other search
			// mode drops it.
			if (seachMode != ItemsSupplyMode.SearchInSelectedTags && seachMode != ItemsSupplyMode.InSelectedTagsIntersection) {
				TagsSelection.ClearSelectedTags();
			}
			// Tags are passed as the selection to skip because the line above has already decided
			// their fate; statuses and collections are always cleared.
			ClearSelections(TagsSelection);
			SelectedWebProduct = null;
			OnItemsSearchModeEntered();
			mAtomicChangeHelper.Commit();
		}


		/// <summary>
		/// The user-facing exit returns to Normal and brings back the selection saved when the
		/// search began.
		/// </summary>
		public void ExitItemsSearchMode() {
			ExitItemsSearchModeCore(ItemsSupplyMode.Normal, true);
		}


		/// <summary>
		/// Rejects non-search modes, null or empty strings, and a folder search with no repository
		/// selected. It also rejects repeating the current mode with the same string: in
		/// SearchInAllFolders with "abc", "abc" is refused but "abd" is accepted.
		/// </summary>
		bool CanEnterSearchMode(string searchString, ItemsSupplyMode newSearchMode) {
			if (!newSearchMode.IsSearchMode() || StringUtil.IsNullOrEmpty(searchString)) {
				return false;
			}

			if (SelectedRepository == null && newSearchMode == ItemsSupplyMode.SearchInSelectedFolder) {
				return false;
			}

			if (ItemsMode == newSearchMode && String.Equals(mItemsSearchString, searchString)) {
				return false;
			}

			return true;
		}


		/// <summary>
		/// Does nothing unless the current mode is a search mode. The saved state is restored
		/// inside the same atomic change as the mode switch, so listeners see one combined change.
		/// Reset runs after Commit whether or not restoring was requested, so saved state never
		/// outlives one search.
		/// </summary>
		void ExitItemsSearchModeCore(ItemsSupplyMode newMode, bool restoreState) {
			if (!ItemsMode.IsSearchMode()) {
				return;
			}

			mItemsSearchString = String.Empty;
			mAtomicChangeHelper.Begin();
			ItemsMode = newMode;
			OnItemsSearchModeExited();

			if (restoreState) {
				mStateData.RestoreTo(this);
			}

			mAtomicChangeHelper.Commit();
			mStateData.Reset();
		}


		void OnItemsSearchModeEntered() {
			ItemsSearchModeEntered?.Invoke(this, EventArgs.Empty);
		}


		void OnItemsSearchModeExited() {
			ItemsSearchModeExited?.Invoke(this, EventArgs.Empty);
		}
		#endregion


		#region WebProductsSearch

		string mWebProductsSearchString = String.Empty;

		public string WebProductsSearchString => mWebProductsSearchString;

		/// <summary>
		/// Null, empty or unchanged strings are ignored, so repeating the current search raises no
		/// events.
		/// </summary>
		public void EnterWebProductsSearchMode(string searchString) {
			if (String.IsNullOrEmpty(searchString) || String.Equals(WebProductsSearchString, searchString)) {
				return;
			}

			mWebProductsSearchString = searchString;
			WebProductsMode = SupplyMode.Search;
			OnWebProductdsSearchModeEntered();
		}

		/// <summary>
		/// Does nothing when already Normal.
		/// </summary>
		public void ExitWebProductsSearchMode() {
			if (WebProductsMode == SupplyMode.Normal) {
				return;
			}

			mWebProductsSearchString = String.Empty;
			WebProductsMode = SupplyMode.Normal;
			OnWebProductdsSearchModeExited();
		}

		void OnWebProductdsSearchModeEntered() {
			WebProductsSearchModeEntered?.Invoke(this, EventArgs.Empty);
		}

		void OnWebProductdsSearchModeExited() {
			WebProductsSearchModeExited?.Invoke(this, EventArgs.Empty);
		}

		#endregion


		#region Tags

		SupplyMode mTagsMode = SupplyMode.Normal;

		public SupplyMode TagsMode {
			get {
				return mTagsMode;
			}
			private set {
				if (mTagsMode == value) {
					return;
				}

				SupplyMode oldvalue = mTagsMode;
				mTagsMode = value;
				OnTagsModeChanged(oldvalue, mTagsMode);
			}
		}


		TagsSortMode mTagsSortMode;

		public TagsSortMode TagsSortMode {
			get {
				return mTagsSortMode;
			}
			set {
				if (mTagsSortMode == value) {
					return;
				}

				var oldValue = mTagsSortMode;
				mTagsSortMode = value;
				OnTagsSortModeChanged(oldValue, mTagsSortMode);
			}
		}


		/// <summary>
		/// The constructor sets Normal before any change is committed, so snapshots never see the
		/// enum's default value.
		/// </summary>
		TagsTreeViewMode mTagsTreeViewMode;

		public TagsTreeViewMode TagsTreeViewMode {
			get {
				return mTagsTreeViewMode;
			}
			set {
				if (mTagsTreeViewMode == value) {
					return;
				}

				var oldValue = mTagsTreeViewMode;
				mTagsTreeViewMode = value;

				OnTagsTreeViewModeChanged(oldValue, value);
			}
		}


		bool mIntersectTags;

		public bool IntersectTags {
			get {
				return mIntersectTags;
			}
			set {
				if (mIntersectTags == value) {
					return;
				}

				mIntersectTags = value;
				OnIntersectTagsChanged();
			}
		}


		/// <summary>The current tags search string.</summary>
		public string TagsSearchString { get; private set; }


		/// <summary>
		/// Null or empty strings are ignored. Unlike the web products search, re-entering with the
		/// same string raises TagsSearchModeEntered again.
		/// </summary>
		public void EnterTagsSearchMode(string searchString) {
			if (String.IsNullOrEmpty(searchString)) {
				return;
			}

			TagsSearchString = searchString;
			TagsMode = SupplyMode.Search;
			OnTagsSearchModeEntered();
		}


		public void ExitTagsSearchMode() {
			if (TagsMode == SupplyMode.Normal) {
				return;
			}

			TagsSearchString = String.Empty;
			TagsMode = SupplyMode.Normal;
			OnTagsSearchModeExited();
		}


		void OnTagsModeChanged(SupplyMode oldValue, SupplyMode newValue) {
			TagsModeChanged?.Invoke(this, new OldNewValueEventArgs<SupplyMode>(oldValue, newValue));
		}


		void OnTagsSearchModeEntered() {
			TagsSearchModeEntered?.Invoke(this, EventArgs.Empty);
		}


		void OnTagsSearchModeExited() {
			TagsSearchModeExited?.Invoke(this, EventArgs.Empty);
		}

		void OnIntersectTagsChanged() {
			IntersectTagsChanged?.Invoke(this, EventArgs.Empty);
		}


		void OnTagsSortModeChanged(TagsSortMode oldValue, TagsSortMode newValue) {
			TagsSortModeChanged?.Invoke(this, new OldNewValueEventArgs<TagsSortMode>(oldValue, newValue));
		}

		void OnTagsTreeViewModeChanged(TagsTreeViewMode oldValue, TagsTreeViewMode newValue) {
			TagsTreeViewModeChanged?.Invoke(this, new OldNewValueEventArgs<TagsTreeViewMode>(oldValue, newValue));
		}

		#endregion


		#region IStateDataprovider

		/// <summary>
		/// The argument must be a snapshot created by this class; any other implementation fails
		/// the cast.
		/// </summary>
		public bool IsCurrentAtomicState(ICurrentStateServiceAtomicState state) {
			return ((CurrentStateServiceAtomicState)state).IsCurrentState(this);
		}

		public ICurrentStateServiceAtomicState GetCurrentAtomicSate() {
			return new CurrentStateServiceAtomicState(this);
		}

		/// <summary>
		/// Applies a snapshot as a normal forward change.
		/// </summary>
		public void SetCurrentAtomicState(ICurrentStateServiceAtomicState state) {
			SetAtomicStateCore(state, false);
		}

		/// <summary>
		/// Applies a snapshot as a revert. The helper is told the target state first, and
		/// OnAtomicChangeHelperChangeCommitted stores a non-null stateToRevertTo as the current
		/// state instead of taking a new snapshot.
		/// </summary>
		public void RevertCurrentAtomicState(ICurrentStateServiceAtomicState state) {
			SetAtomicStateCore(state, true);
		}

		ICurrentStateServiceAtomicState GetCurrentAtomicSateCore() {
			return new CurrentStateServiceAtomicState(this);
		}

		/// <summary>
		/// Applies the snapshot in a fixed order inside one atomic change. Repository, web product
		/// and selections come first. Next the current view mode is left and the saved one entered,
		/// then the repositories, items, web products and tags modes are matched. Entering a saved
		/// items search saves and clears selections again as EnterItemsSearchMode does, so only the
		/// selections that search mode keeps survive.
		/// </summary>
		void SetAtomicStateCore(ICurrentStateServiceAtomicState state, bool isReverting) {
			if (isReverting) {
				mAtomicChangeHelper.BeginRevertingState(state);
			}

			mAtomicChangeHelper.Begin();
			SelectedRepository = state.SelectedRepository;
			SelectedWebProduct = state.SelectedWebProduct;
			ClearSelections();

			foreach (var tag in state.SelectedTags) {
				TagsSelection.AddTagToSelection(tag);
			}

			foreach (var status in state.SelectedStatuses) {
				StatusesSelection.Add(status);
			}

			foreach (var collection in state.SelectedCollections) {
				CollectionsSelection.Add(collection);
			}

			// At most one view mode is active, so only the matching exit runs before the saved
			// view, if any, is entered.
			if (ItemsMode == ItemsSupplyMode.IsolatedView) {
				ExitIsolateViewItemsMode();
			}

			else if (ItemsMode == ItemsSupplyMode.StackView) {
				ExitStackViewItemsMode();
			}

			else if (ItemsMode == ItemsSupplyMode.ReferencesView) {
				ExitReferencesViewItemsMode();
			}

			if (state.ItemsMode == ItemsSupplyMode.IsolatedView) {
				EnterIsolateViewItemsMode(state.CurrentItemPaths);
			}

			else if (state.ItemsMode == ItemsSupplyMode.StackView) {
				EnterStackViewItemsMode(state.CurrentItemPaths);
			}

			else if (state.ItemsMode == ItemsSupplyMode.ReferencesView) {
				EnterReferencesViewItemsMode(state.CurrentItems);
			}

			if (state.RepositoriesMode == SupplyMode.Normal) {
				ExitRepositoriesSearchMode();
			} else if (state.RepositoriesMode == SupplyMode.Search) {
				// Re-entering is skipped when the same search is already active, avoiding a
				// redundant entered event.
				if (RepositoriesMode != SupplyMode.Search || !String.Equals(state.RepositoriesSearchString, RepositoriesSearchString)) {
					EnterRepositoriesSearchMode(state.RepositoriesSearchString);
				}
			}

			if (state.ItemsMode.IsSearchMode()) {
				EnterItemsSearchMode(state.ItemsSearchString, state.ItemsMode);
			} else if (state.ItemsMode == ItemsSupplyMode.Normal) {
				// View modes are left as set above; only a saved Normal mode forces an exit from a
				// search, without restoring the state saved when that search began.
				ExitItemsSearchModeCore(ItemsSupplyMode.Normal, false);
			}

			if (state.WebProductsMode == SupplyMode.Search) {
				EnterWebProductsSearchMode(state.WebProductsSearchString);
			} else if (state.WebProductsMode == SupplyMode.Normal) {
				ExitWebProductsSearchMode();
			}

			if (state.TagsMode == SupplyMode.Normal) {
				ExitTagsSearchMode();
			} else if (state.TagsMode == SupplyMode.Search) {
				// Same guard as for repositories: re-enter only when the mode or the string
				// differs.
				if (TagsMode != SupplyMode.Search || !String.Equals(TagsSearchString, state.TagsSearchString)) {
					EnterTagsSearchMode(state.TagsSearchString);
				}
			}

			mAtomicChangeHelper.Commit();
		}


		/// <summary>
		/// Returns a copy of the tags mode, search string and selected tags that later tag changes
		/// do not alter.
		/// </summary>
		public ITagsState GetTagsState() {
			return new TagsState(this);
		}

		#endregion


		/// <summary>
		/// Immutable snapshot of the service's state; only the private setters inside this class
		/// assign its properties.
		/// </summary>
		class CurrentStateServiceAtomicState : ICurrentStateServiceAtomicState {

			/// <summary>
			/// Baseline used before the first commit: all modes Normal, sequences empty,
			/// repository, web product and search strings null.
			/// </summary>
			public static CurrentStateServiceAtomicState Empty = new CurrentStateServiceAtomicState();


			private CurrentStateServiceAtomicState() {
				TagsMode = SupplyMode.Normal;
				WebProductsMode = SupplyMode.Normal;
				ItemsMode = ItemsSupplyMode.Normal;
				RepositoriesMode = SupplyMode.Normal;
				SelectedTags = Enumerable.Empty<ITag>();
				SelectedStatuses = Enumerable.Empty<Status>();
				CurrentItemPaths = Enumerable.Empty<FilePath>();
				CurrentItems = Enumerable.Empty<IBaseItem>();
				SelectedCollections = Enumerable.Empty<IItemsCollection>();
				Resources = new Dictionary<string, object>();
			}


			/// <summary>
			/// Item paths are copied with ToArray because the service reuses its HashSet.
			/// CurrentItems is an ImmutableArray that later changes replace rather than mutate.
			/// </summary>
			public CurrentStateServiceAtomicState(ICurrentStateService stateService) {
				SelectedRepository = stateService.SelectedRepository;
				SelectedWebProduct = stateService.SelectedWebProduct;
				SelectedTags = stateService.TagsSelection.SelectedTags;
				RepositoriesSearchString = stateService.RepositoriesSearchString;
				RepositoriesMode = stateService.RepositoriesMode;
				ItemsSearchString = stateService.ItemsSearchString;
				ItemsMode = stateService.ItemsMode;
				WebProductsSearchString = stateService.WebProductsSearchString;
				WebProductsMode = stateService.WebProductsMode;
				CurrentItemPaths = stateService.CurrentItemPaths.ToArray();
				TagsSearchString = stateService.TagsSearchString;
				TagsMode = stateService.TagsMode;
				SelectedStatuses = stateService.StatusesSelection.Items;
				CurrentItems = stateService.CurrentItems;
				SelectedCollections = stateService.CollectionsSelection.Items;
				Resources = new Dictionary<string, object>();
			}


			/// <summary>
			/// Compares with the live service. Tags, statuses and collections are compared by count
			/// and membership, so order does not matter: tags {A, B} match {B, A}. Item paths and
			/// items are compared in order with SequenceEqual, so paths [x, y] do not match [y, x].
			/// Strings use ordinal String.Equals, where null and empty differ.
			/// </summary>
			public bool IsCurrentState(ICurrentStateService stateService) {
				if (Object.Equals(SelectedRepository, stateService.SelectedRepository)) {
					if (Object.Equals(SelectedWebProduct, stateService.SelectedWebProduct)
						&& SelectedTags.Count() == stateService.TagsSelection.SelectedTags.Count()
						&& SelectedTags.All(c => stateService.TagsSelection.SelectedTags.Any(cc => c.Equals(cc)))
						&& SelectedStatuses.Count() == stateService.StatusesSelection.Count
						&& SelectedStatuses.All(c => stateService.StatusesSelection.IsSelected(c))
						&& SelectedCollections.Count() == stateService.CollectionsSelection.Count
						&& SelectedCollections.All(c => stateService.CollectionsSelection.IsSelected(c))
						&& CurrentItemPaths.SequenceEqual(stateService.CurrentItemPaths)
						&& CurrentItems.SequenceEqual(stateService.CurrentItems)
						&& String.Equals(RepositoriesSearchString, stateService.RepositoriesSearchString)
						&& RepositoriesMode == stateService.RepositoriesMode
						&& String.Equals(ItemsSearchString, stateService.ItemsSearchString)
						&& ItemsMode == stateService.ItemsMode
						&& String.Equals(WebProductsSearchString, stateService.WebProductsSearchString)
						&& WebProductsMode == stateService.WebProductsMode
						&& String.Equals(TagsSearchString, stateService.TagsSearchString)
						&& TagsMode == stateService.TagsMode) {
						return true;
					}
                }
				return false;
			}

            /// <summary>
            /// Compares two snapshots. For tags, statuses, collections, paths and items it checks
            /// only that each element of this snapshot occurs in the other; counts are not
            /// compared. Items and paths are matched with ==.
            /// </summary>
            public bool Equals(ICurrentStateServiceAtomicState state) {
                if (state == null) {
                    return false;
                }
                if (ReferenceEquals(this, state)) {
                    return true;
                }
				if (Object.Equals(SelectedRepository, state.SelectedRepository)) {
					if (Object.Equals(SelectedWebProduct, state.SelectedWebProduct)
						&& SelectedTags.All(c => state.SelectedTags.Any(cc => c.Equals(cc)))
						&& SelectedStatuses.All(c => state.SelectedStatuses.Any(cc => c.Equals(cc)))
						&& SelectedCollections.All(c => state.SelectedCollections.Any(cc => c.Equals(cc)))
						&& CurrentItemPaths.All(path => state.CurrentItemPaths.Any(cpath => cpath == path))
						&& CurrentItems.All(i => state.CurrentItems.Any(ci => ci == i))
						&& String.Equals(RepositoriesSearchString, state.RepositoriesSearchString)
						&& RepositoriesMode == state.RepositoriesMode
						&& String.Equals(ItemsSearchString, state.ItemsSearchString)
						&& ItemsMode == state.ItemsMode
						&& String.Equals(WebProductsSearchString, state.WebProductsSearchString)
						&& WebProductsMode == state.WebProductsMode
						&& String.Equals(TagsSearchString, state.TagsSearchString)
						&& TagsMode == state.TagsMode) {
						return true;
					}
                }
                return false;
            }

			/// <summary>
			/// Routes object equality through the snapshot overload; anything that is not an
			/// ICurrentStateServiceAtomicState compares unequal.
			/// </summary>
			public override bool Equals(object obj) {
				return Equals(obj as ICurrentStateServiceAtomicState);
			}

			public IRepository SelectedRepository {
				get;
				private set;
			}

			public IWebProduct SelectedWebProduct {
				get;
				private set;
			}

			public IEnumerable<ITag> SelectedTags {
				get;
				private set;
			}

			public IEnumerable<Status> SelectedStatuses {
				get;
				private set;
			}

			public IEnumerable<IItemsCollection> SelectedCollections {
				get;
				private set;
			}

			public IEnumerable<FilePath> CurrentItemPaths {
				get;
				private set;
			}

			public IEnumerable<IBaseItem> CurrentItems {
				get;
				private set;
			}

			public string RepositoriesSearchString {
				get;
				private set;
			}

			public SupplyMode RepositoriesMode {
				get;
				private set;
			}

			public string ItemsSearchString {
				get;
				private set;
			}

			public ItemsSupplyMode ItemsMode {
				get;
				private set;
			}

			public string WebProductsSearchString {
				get;
				private set;
			}

			public SupplyMode WebProductsMode {
				get;
				private set;
			}

			public string TagsSearchString {
				get;
				private set;
			}

			public SupplyMode TagsMode {
				get;
				private set;
			}

			/// <summary>
			/// Each snapshot gets its own empty dictionary.
			/// </summary>
			public Dictionary<string, object> Resources {
				get;
				private set;
			}

        }

		/// <summary>
		/// Read-only copy of the tags state; the selected tags are copied with ToArray when it is
		/// constructed.
		/// </summary>
		class TagsState : ITagsState {

			public SupplyMode TagsMode {
				get;
				private set;
			}

			public string TagsSearchString {
				get;
				private set;
			}

			public IEnumerable<ITag> SelectedTags {
				get;
				private set;
			}

			internal TagsState(ICurrentStateService stateService) {
				TagsMode = stateService.TagsMode;
				TagsSearchString = stateService.TagsSearchString;
				SelectedTags = stateService.TagsSelection.SelectedTags.ToArray();
			}
		}


		/// <summary>
		/// Selection saved by EnterItemsSearchMode and brought back by ExitItemsSearchMode.
		/// </summary>
		class StateData {

			public IRepository SelectedRepository;
			public IWebProduct SelectedWebProduct;
			public IEnumerable<ITag> SelectedTags;
			public IEnumerable<Status> SelectedStatuses;

			/// <summary>
			/// Called after every search exit. After it, RestoreTo cannot run until Save is called
			/// again, because the sequences are null.
			/// </summary>
			public void Reset() {
				SelectedTags = null;
				SelectedWebProduct = null;
				SelectedRepository = null;
				SelectedStatuses = null;
			}

			public void Save(ICurrentStateService currentStateService) {
				SelectedRepository = currentStateService.SelectedRepository;
				SelectedTags = currentStateService.TagsSelection.SelectedTags;
				SelectedStatuses = currentStateService.StatusesSelection.Items;
				SelectedWebProduct = currentStateService.SelectedWebProduct;
			}

			/// <summary>
			/// Restores only one source, in priority order: tags, then statuses, then repository,
			/// otherwise the web product, even if null. With no saved tags, statuses {S} and
			/// repository R, only {S} is restored. Restoring just one fits the rule that these
			/// sources exclude each other.
			/// </summary>
			public void RestoreTo(ICurrentStateService currentStateService) {
				if (SelectedTags.Any()) {
					currentStateService.TagsSelection.SetSelectedTags(SelectedTags);
				} else if (SelectedStatuses.Any()) {
					currentStateService.StatusesSelection.SetSelection(SelectedStatuses);
				} else if (SelectedRepository != null) {
					currentStateService.SelectedRepository = SelectedRepository;
				} else {
					currentStateService.SelectedWebProduct = SelectedWebProduct;
				}
			}
		}
		readonly StateData mStateData;


		#region ISelectionDependencyProvider

		/// <summary>
		/// Ordered oldest first; the most recently selected repository is at the end.
		/// </summary>
		ImmutableArray<DirectoryPath> mRecentRepositoriesPaths = ImmutableArray<DirectoryPath>.Empty;
		public IReadOnlyList<DirectoryPath> RecentRepositoryPaths => mRecentRepositoriesPaths;

		/// <summary>
		/// Recomputed by GetItemsSupplyType on each commit, so it lags behind the fields while an
		/// atomic change is open.
		/// </summary>
		public ItemsSupplyType ItemsSupplyType {
			get;
			private set;
		}

		#endregion


		#region Service Lifetime

		#region Save/Restore

		/// <summary>
		/// With no active web products workspace the category stays unchanged. Otherwise the stored
		/// ID, or -1 when none is stored, is assigned through the property, which raises
		/// SelectedWebCategoryChanged if it differs.
		/// </summary>
		void LoadLastActiveWebCategoryID() {
			var webProductsWorkspace = mSettingsManager.ActiveWebProductsWorkspace;
			if (webProductsWorkspace == null) {
				return;
			}

			var settingsProvider = webProductsWorkspace.SettingsProvider;
			SelectedWebCategoryID = settingsProvider.GetLongSettingValue(
				LastActiveCategoryIDSettingKey,
				-1
			);
		}

		/// <summary>
		/// The active workspace is dereferenced directly here, unlike the web products workspace
		/// above, which is checked for null.
		/// </summary>
		void LoadRecentFolders() {
			mRecentRepositoriesPaths = mSettingsManager.ActiveWorkspace.SettingsProvider.TryGetListSettingValueJSON<DirectoryPath>(RecentRepositoryPathsSettingKey).ToImmutableArray();
		}

		#endregion


		#endregion



		#region SelectedWebProduct Changed
		public event SelectedWebProductChangedEventHandler SelectedWebProductChanged;

		/// <summary>
		/// A non-null product becomes the only source of items: repository, selections, search and
		/// every view mode are cleared. Clearing the repository sends null into
		/// OnSelectedRepositoryChanged, which does not clear the web product back, so the two
		/// handlers do not loop.
		/// </summary>
		void OnSelectedWebProductChanged(IWebProduct oldvalue, IWebProduct newvalue) {
			mAtomicChangeHelper.Begin();
			if (newvalue != null) {
				SelectedRepository = null;
				ClearSelections();
				ExitItemsSearchModeCore(ItemsSupplyMode.Normal, false);
				ExitIsolateViewItemsMode();
				ExitStackViewItemsMode();
				ExitReferencesViewItemsMode();
			}
			if (SelectedWebProductChanged != null) {
				SelectedWebProductChanged(this, new SelectedWebProductChangedEventArgs(oldvalue, newvalue));
			}
			mAtomicChangeHelper.Commit();
		}
		#endregion


		#region SelectedWebCategoryID Changed
		public event SelectedWebCategoryChangedEventHandler SelectedWebCategoryChanged;

		/// <summary>
		/// Raised directly, outside any atomic change.
		/// </summary>
		void OnSelectedWebCategoryChanged(long oldvalue, long newvalue) {
			if (SelectedWebCategoryChanged != null) {
				SelectedWebCategoryChanged(this, new SelectedWebCategoryChangedEventArgs(oldvalue, newvalue));
			}
		}

		#endregion


		#region SelectedRepository Changed
		public event SelectedRepositoryChangedEventHandler SelectedRepositoryChanged;

		/// <summary>
		/// Mirrors OnSelectedWebProductChanged for a non-null repository. The recent list is
		/// updated after Commit, so it is not part of the atomic change; it is not in the snapshot
		/// either.
		/// </summary>
		void OnSelectedRepositoryChanged(IRepository oldvalue, IRepository newvalue) {
			mAtomicChangeHelper.Begin();
			if (newvalue != null) {
				SelectedWebProduct = null;
				ClearSelections();
				ExitItemsSearchModeCore(ItemsSupplyMode.Normal, false);
				ExitStackViewItemsMode();
				ExitIsolateViewItemsMode();
				ExitReferencesViewItemsMode();
			}
			SelectedRepositoryChanged?.Invoke(this, new SelectedRepositoryChangedEventArgs(oldvalue, newvalue));
			mAtomicChangeHelper.Commit();
			UpdateRecentRepositoryPaths(newvalue);
		}

		/// <summary>
		/// Moves the repository to the end of the list, adding it if absent. With [A, B, C],
		/// selecting B gives [A, C, B]. With 20 entries, a new D makes 21, so index 0 is removed.
		/// </summary>
		void UpdateRecentRepositoryPaths(IRepository newRepository) {
			if (newRepository == null) {
				return;
			}

			var repoPath = newRepository.DirectoryPath;
			var index = mRecentRepositoriesPaths.IndexOf(repoPath, EqualityComparer<DirectoryPath>.Default);

			// Remove & re-add to move to end if item is on the list
			if (index > -1) {
				mRecentRepositoriesPaths = mRecentRepositoriesPaths.RemoveAt(index);
			}

			mRecentRepositoriesPaths = mRecentRepositoriesPaths.Add(repoPath);

			if (mRecentRepositoriesPaths.Length > MaxRecentRepositoriesCount) {
				mRecentRepositoriesPaths = mRecentRepositoriesPaths.RemoveAt(0);
			}
		}

		/// <summary>
		/// With no argument all three selections are cleared. Otherwise the selection that is the
		/// same object as selectionToSkip is left alone; the selection handlers pass their sender
		/// so the selection that just changed keeps its new contents.
		/// </summary>
		void ClearSelections(object selectionToSkip = null) {
			if (selectionToSkip == null) {
				StatusesSelection.Clear();
				TagsSelection.ClearSelectedTags();
				CollectionsSelection.Clear();
				return;
			}

			if (!ReferenceEquals(selectionToSkip, TagsSelection)) {
				TagsSelection.ClearSelectedTags();
			}
			if (!ReferenceEquals(selectionToSkip, StatusesSelection)) {
				StatusesSelection.Clear();
			}
			if (!ReferenceEquals(selectionToSkip, CollectionsSelection)) {
				CollectionsSelection.Clear();
			}
		}
		#endregion


		#region ModeChanged Events

		public event StateServiceModeChangedEventHandler RepositoriesModeChanged;
		public event StateServiceItemsModeChangedEventHandler ItemsModeChanged;
		public event StateServiceModeChangedEventHandler WebProductsModeChanged;


		void OnRepositoriesModeChanged(SupplyMode oldMode, SupplyMode newMode) {
			if (RepositoriesModeChanged != null) {
				RepositoriesModeChanged(this, new StateServiceModeChangedEventArgs(oldMode, newMode));
			}
		}

		void OnItemsModeChanged(ItemsSupplyMode oldMode, ItemsSupplyMode newMode) {
			if (ItemsModeChanged != null) {
				ItemsModeChanged(this, new StateServiceItemsModeChangedEventArgs(oldMode, newMode));
			}
		}


		void OnWebProductsModeChanged(SupplyMode oldMode, SupplyMode newMode) {
			if (WebProductsModeChanged != null) {
				WebProductsModeChanged(this, new StateServiceModeChangedEventArgs(oldMode, newMode));
			}
		}
		#endregion




		#region Event Handlers

		/// <summary>
		/// Mirror of OnCurrentItemsChanged for item paths. A non-empty path set clears repository,
		/// web product, selections and any current items, and an empty set skips this to avoid
		/// mutual recursion. oldValue is an array copy but newValue is the live set, which later
		/// changes will alter.
		/// </summary>
		void OnCurrentItemPathsChanged(IEnumerable<FilePath> oldValue, IEnumerable<FilePath> newValue, ItemsSupplyMode mode) {
			mAtomicChangeHelper.Begin();
			if (newValue.Any()) {
				SelectedWebProduct = null;
				SelectedRepository = null;
				ClearSelections();
				ExitItemsSearchModeCore(mode, false);
				SetCurrentItemsCore(Enumerable.Empty<IBaseItem>(), mode);
			}
			CurrentItemPathsChanged?.Invoke(this, new OldNewValueEventArgs<IEnumerable<FilePath>>(oldValue, newValue));
			mAtomicChangeHelper.Commit();
		}


		/// <summary>
		/// Reports the last committed snapshot as the state being left.
		/// </summary>
		void OnAtomicChangeHelperChangeStarted(bool isRevertingState) {
			if (CurrentAtomicStateChangeStarted != null) {
				CurrentAtomicStateChangeStarted(this, new AtomicStateChangeStartedEventArgs(isRevertingState, mCurrentAtomicState));
			}
		}


		/// <summary>
		/// Order matters: the new snapshot is stored and ItemsSupplyType recomputed before
		/// CurrentAtomicStateChanged fires, so handlers can read both. During a revert the supplied
		/// target state is stored instead of a new snapshot.
		/// </summary>
		void OnAtomicChangeHelperChangeCommitted(bool isRevertingState, ICurrentStateServiceAtomicState stateToRevertTo) {
			var oldAtomicStateServiceState = mCurrentAtomicState;
			mCurrentAtomicState = stateToRevertTo != null ? stateToRevertTo : GetCurrentAtomicSateCore();
			ItemsSupplyType = GetItemsSupplyType();
			if (CurrentAtomicStateChanged != null) {
				CurrentAtomicStateChanged(this, new AtomicStateChangedEventArgs(isRevertingState, oldAtomicStateServiceState, mCurrentAtomicState));
			}
		}


		/// <summary>
		/// All persisted values load inside one atomic change, so listeners get a single
		/// CurrentAtomicStateChanged.
		/// </summary>
		void OnApplicationFullyInitializedMessageHandler() {
			mAtomicChangeHelper.Begin();
			LoadLastActiveWebCategoryID();
			LoadRecentFolders();
			IntersectTags = mSettingsManager.LastIntersectTagsValue;
			mAtomicChangeHelper.Commit();
		}


		/// <summary>
		/// Any exception is logged and swallowed so shutdown continues. A failure skips the saves
		/// that follow it in the try block.
		/// </summary>
		void OnApplicationIsShuttingDownMessageHandler() {
			try {
				var webWorkspace = mSettingsManager.ActiveWebProductsWorkspace;
				if (webWorkspace != null) {
					var webSettingsProvider = webWorkspace.SettingsProvider;
					webSettingsProvider.SetLongValue(
						LastActiveCategoryIDSettingKey,
						SelectedWebCategoryID
					);
				}
				mSettingsManager.LastIntersectTagsValue = IntersectTags;
				mSettingsManager.ActiveWorkspace.SettingsProvider.SetSettingValueJSON(
					RecentRepositoryPathsSettingKey,
					RecentRepositoryPaths
				);
			} catch (Exception ex) {
				Log.Error(ex, "Exception while saving settings on application shutting down");
			}
		}


		/// <summary>
		/// Opens the atomic change that OnTagsSelectionAfterSelectedTagsChangedEventHandler
		/// commits, so the pair must arrive together.
		/// </summary>
		void OnTagsSelectionChangingEventHandler(object sernder, EventArgs e) {
			mAtomicChangeHelper.Begin();
		}


		/// <summary>
		/// A non-empty tag selection becomes the only source of items: repository, web product, the
		/// other selections, any search and every view mode are cleared. Commit runs even when the
		/// selection became empty, closing the Begin from the Changing handler.
		/// </summary>
		void OnTagsSelectionAfterSelectedTagsChangedEventHandler(object sender, SelectedTagsChangedEventArgs e) {
			if (e.NewValue.Any()) {
				SelectedRepository = null;
				SelectedWebProduct = null;
				ClearSelections(sender);
				ExitItemsSearchModeCore(ItemsSupplyMode.Normal, false);
				ExitIsolateViewItemsMode();
				ExitStackViewItemsMode();
				ExitReferencesViewItemsMode();
			}
			mAtomicChangeHelper.Commit();
		}


		/// <summary>
		/// Opens the atomic change committed by OnStatusesSelectionAfterChangedRaisedEventHandler.
		/// </summary>
		void OnStatusesSelectionChangingEventHandler(object sender, EventArgs e) {
			mAtomicChangeHelper.Begin();
		}


		/// <summary>
		/// Same exclusivity rule as for tags, applied when the status selection becomes non-empty;
		/// Commit always runs.
		/// </summary>
		void OnStatusesSelectionAfterChangedRaisedEventHandler(object sender, OldNewValueEventArgs<IEnumerable<Status>> e) {
			if (e.NewValue.Any()) {
				SelectedRepository = null;
				SelectedWebProduct = null;
				ClearSelections(sender);
				ExitItemsSearchModeCore(ItemsSupplyMode.Normal, false);
				ExitIsolateViewItemsMode();
				ExitStackViewItemsMode();
				ExitReferencesViewItemsMode();
			}
			mAtomicChangeHelper.Commit();
		}


		/// <summary>
		/// Opens the atomic change committed by
		/// OnCollectionsSelectionAfterChangedRaisedEventHandler.
		/// </summary>
		void OnCollectionsSelectionChangingEventHandler(object sender, EventArgs e) {
			mAtomicChangeHelper.Begin();
		}


		/// <summary>
		/// Same exclusivity rule as for tags, applied when the collection selection becomes
		/// non-empty; Commit always runs.
		/// </summary>
		void OnCollectionsSelectionAfterChangedRaisedEventHandler(object sender, OldNewValueEventArgs<IEnumerable<IItemsCollection>> e) {
			if (e.NewValue.Any()) {
				SelectedRepository = null;
				SelectedWebProduct = null;
				ClearSelections(sender);
				ExitItemsSearchModeCore(ItemsSupplyMode.Normal, false);
				ExitIsolateViewItemsMode();
				ExitStackViewItemsMode();
				ExitReferencesViewItemsMode();
			}
			mAtomicChangeHelper.Commit();
		}


		#endregion

		#region Isolate
		/// <summary>
		/// The paths are materialized first so SetCurrentItemPathsCore can enumerate them more than
		/// once; the result says whether anything changed.
		/// </summary>
		public bool EnterIsolateViewItemsMode(IEnumerable<FilePath> itemPaths) {
			return SetCurrentItemPathsCore(itemPaths.ToArray(), ItemsSupplyMode.IsolatedView);
		}

		/// <summary>
		/// Drops the given paths from the set in place, without checking the mode, opening an
		/// atomic change or raising CurrentItemPathsChanged. Only ItemPathsRemoved fires, carrying
		/// the paths as passed, including any that were not in the set. The snapshot catches up at
		/// the next commit.
		/// </summary>
		public void RemoveItemPathsFromIsolatedView(IEnumerable<FilePath> itemPaths) {
			var newSet = CurrentItemPaths.Where(itemFullPath => !itemPaths.Contains(itemFullPath)).ToArray();
			if (!newSet.SequenceEqual(CurrentItemPaths)) {
  				mCurrentItemPaths.Clear();
				mCurrentItemPaths.AddRange(newSet);
				OnItemPathsRemoved(itemPaths);
			}
		}

		/// <summary>
		/// Only leaves IsolatedView, emptying the paths and returning to Normal.
		/// </summary>
		public void ExitIsolateViewItemsMode() {
			if (ItemsMode == ItemsSupplyMode.IsolatedView) {
				SetCurrentItemPathsCore(Enumerable.Empty<FilePath>(), ItemsSupplyMode.Normal);
			}
		}

		/// <summary>
		/// Returns false when the mode is unchanged and the new paths equal the set's current
		/// enumeration in order; paths in a different order count as a change. Otherwise the old
		/// contents are copied before the set is cleared and refilled, then the mode and side
		/// effects run inside one atomic change.
		/// </summary>
		bool SetCurrentItemPathsCore(IEnumerable<FilePath> newItemPaths, ItemsSupplyMode mode) {
			if (mCurrentItemPaths == null) {
				if (newItemPaths == null && ItemsMode == mode) {
					return false;
				}
			} else if (newItemPaths != null && ItemsMode == mode && mCurrentItemPaths.SequenceEqual(newItemPaths)) {
				return false;
			}
			FilePath[] oldValue = mCurrentItemPaths.ToArray();
			mAtomicChangeHelper.Begin();
			mCurrentItemPaths.Clear();
			mCurrentItemPaths.AddRange(newItemPaths);
			ItemsMode = mode;
			OnCurrentItemPathsChanged(oldValue, mCurrentItemPaths, mode);
			mAtomicChangeHelper.Commit();
			return true;
		}

		/// <summary>
		/// Carries the requested paths, not the ones actually removed.
		/// </summary>
		void OnItemPathsRemoved(IEnumerable<FilePath> itemPaths) {
			ItemPathsRemoved?.Invoke(this, new SingleValueEventArgs<IEnumerable<FilePath>>(itemPaths));
		}

		#endregion

		public IItemsContainer CurrentItemsContainer {
			get {
				return mCurrentItemsContainer;
			}
			// Compared by reference; changes raise CurrentItemsContainerChanged directly and are
			// not part of the atomic snapshot.
			set {
				if (Object.ReferenceEquals(mCurrentItemsContainer, value)) {
					return;
				}
				var oldValue = mCurrentItemsContainer;
				mCurrentItemsContainer = value;
				OnCurrentItemsContainerChanged(oldValue, mCurrentItemsContainer);
			}
		}

		void OnCurrentItemsContainerChanged(IItemsContainer oldValue, IItemsContainer newValue) {
			CurrentItemsContainerChanged?.Invoke(this, new OldNewValueEventArgs<IItemsContainer>(oldValue, newValue));
		}


		#region Event Raisers
		public event OldNewValueEventHandler<SupplyMode> TagsModeChanged;

		public event OldNewValueEventHandler<TagsSortMode> TagsSortModeChanged;
		public event OldNewValueEventHandler<TagsTreeViewMode> TagsTreeViewModeChanged;

		public event EventHandler IntersectTagsChanged;

		public event OldNewValueEventHandler<StackingSettings> StackingSettingsChanged;

		public event EventHandler WebProductsSearchModeEntered;
		public event EventHandler WebProductsSearchModeExited;
		public event EventHandler ItemsSearchModeEntered;
		public event EventHandler ItemsSearchModeExited;
		public event EventHandler RepositoriesSearchModeEntered;
		public event EventHandler RepositoriesSearchModeExited;
		public event EventHandler TagsSearchModeEntered;
		public event EventHandler TagsSearchModeExited;

		public event AtomicStateChangeStartedEventHandler CurrentAtomicStateChangeStarted;
		public event AtomicStateChangedEventHandler CurrentAtomicStateChanged;

		public event OldNewValueEventHandler<IEnumerable<FilePath>> CurrentItemPathsChanged;
		public event SingleValueArgsEventHandler<IEnumerable<FilePath>> ItemPathsRemoved;
		public event OldNewValueEventHandler<IEnumerable<IBaseItem>> CurrentItemsChanged;
		#endregion


		IItemsContainer mCurrentItemsContainer;
		public event OldNewValueEventHandler<IItemsContainer> CurrentItemsContainerChanged;


		#region Helper Methods
		/// <summary>
		/// The first matching rule wins. Search modes and the references view are decided by mode
		/// alone, then repository, web product, tags, item paths, statuses and collections are
		/// checked in that order. A folder search with a repository selected gives
		/// SearchInSelectedRepository, not SingleRepository. Isolated and stack views fall through
		/// to ItemPaths, since setting paths clears the sources checked before it.
		/// </summary>
		ItemsSupplyType GetItemsSupplyType() {
			if (ItemsMode == ItemsSupplyMode.SearchInAllFolders) {
				return ItemsSupplyType.SearchInAllRepositories;
			}
			if (ItemsMode == ItemsSupplyMode.SearchInSelectedFolder) {
				return ItemsSupplyType.SearchInSelectedRepository;
			}
			if (ItemsMode == ItemsSupplyMode.SearchInAllTags) {
				return ItemsSupplyType.SearchInTags;
			}
			if (ItemsMode == ItemsSupplyMode.SearchInSelectedTags || ItemsMode == ItemsSupplyMode.InSelectedTagsIntersection) {
				return ItemsSupplyType.SearchInSelectedTags;
			}
			if (ItemsMode == ItemsSupplyMode.ReferencesView) {
				return ItemsSupplyType.ExternalReferences;
			}
			if (SelectedRepository != null) {
				return SelectedRepository.ShouldIncludeChildRepositoriesWhenSupplying() ? ItemsSupplyType.RepositoryAndSubrepositories : ItemsSupplyType.SingleRepository;
			}
			if (SelectedWebProduct != null) {
				return ItemsSupplyType.WebProduct;
			}
			if (TagsSelection.SelectedTags.Any()) {
				return ItemsSupplyType.Tags;
			}
			if (CurrentItemPaths.Any()) {
				return ItemsSupplyType.ItemPaths;
			}
			if (StatusesSelection.HasItems) {
				return ItemsSupplyType.Statuses;
			}
			if (CollectionsSelection.HasItems) {
				return ItemsSupplyType.Collections;
			}
			return ItemsSupplyType.Undefined;
		}
		#endregion

	}
}
