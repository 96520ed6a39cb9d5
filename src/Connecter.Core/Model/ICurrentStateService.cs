using System;
using sybelio;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;
using Connecter.Model.BusinessObjects.WebProducts;

namespace Connecter.Model
{
    /// <summary>
    /// Manages current mode and current selection of repository, items and tags, as well as
    /// current isolated items and their current display mode.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This service also provides a "CurrentContext" property, which allows the client to get the list of current 
    /// selected items or selected repository without knowing whether the main window is in "repository mode" or "items mode".
    /// </para>
    /// <para>
	/// "Current tag values" are what the user has selected in the tags panel, aka the tag filters.
	/// </para>
    /// THREAD SAFETY: This class is not thread safe. All the methods must be called by the UI thread.
    /// </remarks>
    public interface ICurrentStateService : IDispatcherObject<ICurrentStateService>
    {
        #region Repositories Mode
        /// <summary>
        /// Folder panel mode and the current selection.
        /// </summary>
        SupplyMode RepositoriesMode { get; }
        IRepository SelectedRepository { get; set; }
        /// <summary>
        /// Holds the search text while the folder panel is in search mode.
        /// </summary>
        string RepositoriesSearchString { get; }

        /// <summary>
        /// Enter and Exit calls come in pairs; each raises its own event.
        /// </summary>
        void EnterRepositoriesSearchMode(string searchString);
        void ExitRepositoriesSearchMode();

        /// <summary>
        /// Recently used folder paths, exposed read-only.
        /// </summary>
        IReadOnlyList<DirectoryPath> RecentRepositoryPaths { get; }
        #endregion
        
        #region Items Mode
        /// <summary>
        /// Returns the supply type of the currently suply items.
        /// </summary>
        /// <remarks>
        /// <para><b>Side effects:</b></para>
        /// * If <see cref="ItemsMode"/> is <see cref="ItemsSupplyMode.NormalOrFilteredView"/>,
        ///   this property will return <see cref="ItemsSupplyType.RepositoryContents"/>.
        /// * If <see cref="ItemsMode"/> is <see cref="ItemsSupplyMode.Search"/>,
        ///   this property will return <see cref="ItemsSupplyType.SearchResults"/>.
        /// * If <see cref="ItemsMode"/> is <see cref="ItemsSupplyMode.IsolateView"/>
        ///   or <see cref="ItemsSupplyMode.StackView"/>,
        ///   this property will return the <see cref="ItemsSupplyType"/> of the <see cref="CurrentItemsContainer"/>.
        /// * If <see cref="ItemsMode"/> is <see cref="ItemsSupplyMode.SearchMode"/>,
        ///   and there is a selected repository, this property will return <see cref="ItemsSupplyType.SearchResults"/>.
        /// * If <see cref="ItemsMode"/> is <see cref="ItemsSupplyMode.SearchMode"/>,
        ///   and <see cref="ItemsSearchString"/> is empty,
        ///   and <see cref="TagsSelection"/> holds at least one item,
        ///   this property will return <see cref="ItemsSupplyType.SelectedTagsContents"/>.
        /// * If <see cref="ItemsMode"/> is <see cref="ItemsSupplyMode.SearchMode"/>,
        ///   and <see cref="ItemsSearchString"/> is empty,
        ///   and <see cref="TagsSelection"/> does not hold any items,
        ///   this property will return <see cref="ItemsSupplyType.None"/>.
        /// </remarks>
        ItemsSupplyType ItemsSupplyType { get; }
        /// <summary>
        /// ItemsModeChanged is raised when this changes.
        /// </summary>
        ItemsSupplyMode ItemsMode { get; }
        /// <summary>
        /// Returns the collection of items currently being displayed by the application.
        /// returns <see cref="ItemsMode" /> depending
        /// on the current application state, i.e. whether it is isolated, stacked,
        /// supplying items from search, or from the repository contents.
        /// </summary>
        IItemsContainer CurrentItemsContainer { get; set; }

        /// <summary>
        /// Path and item views of the current list; each has its own change event.
        /// </summary>
        IEnumerable<FilePath> CurrentItemPaths { get; }
        IEnumerable<IBaseItem> CurrentItems { get; }

        #region Isolate Item
        /// <summary>
        /// Returns a bool telling whether the mode was entered.
        /// </summary>
        bool EnterIsolateViewItemsMode(IEnumerable<FilePath> itemPaths);
        /// <summary>
        /// Narrows the isolated set and raises ItemPathsRemoved.
        /// </summary>
        void RemoveItemPathsFromIsolatedView(IEnumerable<FilePath> itemPaths);
        void ExitIsolateViewItemsMode();
        #endregion

        #region Stack View
        /// <summary>
        /// Setting this raises StackingSettingsChanged.
        /// </summary>
        StackingSettings StackingSettings { get; set; }

        /// <summary>
        /// Returns a bool telling whether stack view was entered.
        /// </summary>
        bool EnterStackViewItemsMode(IEnumerable<FilePath> itemPaths);
        void ExitStackViewItemsMode();

        /// <summary>
        /// Takes items instead of paths, unlike the isolate and stack entry methods.
        /// </summary>
        bool EnterReferencesViewItemsMode(IEnumerable<IBaseItem> items);
        void ExitReferencesViewItemsMode();
        #endregion

        #region Search Mode
        string ItemsSearchString { get; }
        /// <summary>
        /// Settable; kept apart from the search text, which only EnterItemsSearchMode sets.
        /// </summary>
        ItemsSearchOptions ItemsSearchOptions { get; set; }
    
        /// <summary>
        /// searchMode picks which search flavour ItemsMode takes.
        /// </summary>
        void EnterItemsSearchMode(string searchString, ItemsSupplyMode searchMode);
        void ExitItemsSearchMode();
        #endregion
        #endregion

        #region Items Selection
        /// <summary>
        /// The item selection lives in its own object.
        /// </summary>
        IItemsSelection ItemsSelection { get; }
        #endregion

        #region Web Products Mode
        /// <summary>
        /// Web products panel mode, selection and category.
        /// </summary>
        SupplyMode WebProductsMode { get; }
        IWebProduct SelectedWebProduct { get; set; }
        /// <summary>
        /// Category held by a numeric ID; SelectedWebCategoryChanged reports changes.
        /// </summary>
        long SelectedWebCategoryID { get; set; }
        string WebProductsSearchString { get; }

        void EnterWebProductsSearchMode(string searchString);
        void ExitWebProductsSearchMode();
        #endregion
        
        #region Tags Mode
        /// <summary>
        /// Returns a tags-state object rather than the loose properties.
        /// </summary>
        ITagsState GetTagsState();

        #region Tags Selection
        ITagsSelection TagsSelection { get; }

        /// <summary>
        /// Getter/Setter for intersecting tags or performing a union on them.
        /// </summary>
        bool IntersectTags { get; set; }

        #endregion

        /// <summary>
        /// Tags panel mode; TagsModeChanged reports old and new values.
        /// </summary>
        SupplyMode TagsMode { get; }

        /// <summary>
        /// TagsTreeViewModeChanged is raised when this is set.
        /// </summary>
        TagsTreeViewMode TagsTreeViewMode { get; set; }

        /// <summary>
        /// TagsSortModeChanged is raised when this is set.
        /// </summary>
        TagsSortMode TagsSortMode { get; set; }

        string TagsSearchString { get; }

        /// <summary>
        /// Enter sets TagsSearchString; pair it with ExitTagsSearchMode.
        /// </summary>
        void EnterTagsSearchMode(string searchString);
        void ExitTagsSearchMode();
        #endregion

        #region Statuses Selection
        /// <summary>
        /// Selected statuses, part of the atomic state.
        /// </summary>
        ISelection<Status> StatusesSelection { get; }
        #endregion

        #region Collections Selection
        /// <summary>
        /// Selected collections, part of the atomic state.
        /// </summary>
        ISelection<IItemsCollection> CollectionsSelection { get; }
        #endregion

        #region Atomic State
        /// <summary>
        /// Compares against the current snapshot using the state's IEquatable.
        /// </summary>
        bool IsCurrentAtomicState(ICurrentStateServiceAtomicState state);

        /// <summary>
        /// Captures the current selection and modes as one snapshot.
        /// </summary>
        ICurrentStateServiceAtomicState GetCurrentAtomicSate();

        /// <summary>
        /// Applies a snapshot at once, raising the Started event and then the Changed event.
        /// </summary>
        void SetCurrentAtomicState(ICurrentStateServiceAtomicState state);

        /// <summary>
        /// Takes the state to undo, so a caller can back out a snapshot it applied.
        /// </summary>
        void RevertCurrentAtomicState(ICurrentStateServiceAtomicState state);
        #endregion

        #region EVENTS
        event SelectedWebCategoryChangedEventHandler SelectedWebCategoryChanged;
        event SelectedWebProductChangedEventHandler SelectedWebProductChanged;
        event SelectedRepositoryChangedEventHandler SelectedRepositoryChanged;
        /// <summary>
        /// Old/new value events give listeners both lists for diffing.
        /// </summary>
        event OldNewValueEventHandler<IEnumerable<IBaseItem>> CurrentItemsChanged;
        event OldNewValueEventHandler<IEnumerable<FilePath>> CurrentItemPathsChanged;
        /// <summary>
        /// Raised when paths leave the isolated view.
        /// </summary>
        event SingleValueArgsEventHandler<IEnumerable<FilePath>> ItemPathsRemoved;
        event OldNewValueEventHandler<SupplyMode> TagsModeChanged;
        event OldNewValueEventHandler<TagsSortMode> TagsSortModeChanged;
        event OldNewValueEventHandler<TagsTreeViewMode> TagsTreeViewModeChanged;
        event OldNewValueEventHandler<IItemsContainer> CurrentItemsContainerChanged;
        event EventHandler IntersectTagsChanged;
        event OldNewValueEventHandler<StackingSettings> StackingSettingsChanged;

        /// <summary>
        /// Search enter and exit each have their own events for every panel.
        /// </summary>
        event EventHandler RepositoriesSearchModeEntered;
        event EventHandler RepositoriesSearchModeExited;
        event EventHandler ItemsSearchModeEntered;
        event EventHandler ItemsSearchModeExited;
        event EventHandler WebProductsSearchModeEntered;
        event EventHandler WebProductsSearchModeExited;
        event EventHandler TagsSearchModeEntered;
        event EventHandler TagsSearchModeExited;
        /// <summary>
        /// Items use their own handler type because they have a richer mode enum.
        /// </summary>
        event StateServiceModeChangedEventHandler RepositoriesModeChanged;
        event StateServiceItemsModeChangedEventHandler ItemsModeChanged;
        event StateServiceModeChangedEventHandler WebProductsModeChanged;

        /// <summary>
        /// Started comes before the swap and Changed after it, so listeners can suspend work in
        /// between.
        /// </summary>
        event AtomicStateChangeStartedEventHandler CurrentAtomicStateChangeStarted;
        event AtomicStateChangedEventHandler CurrentAtomicStateChanged;
        #endregion
    }
}
