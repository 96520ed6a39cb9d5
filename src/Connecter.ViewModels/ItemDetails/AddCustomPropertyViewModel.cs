/*
 * Backs the drop-down for picking a custom property definition to add to the selected item. It
 * keeps one row view model per definition from the definitions container and shows them through a
 * collection view filtered on the search text. Services and the definitions container are read
 * through the parent details view model. The parent passes in the current item with ItemChanged
 * and clears it with ResetState, and each row reads that item when its add command runs. Container
 * load, add and remove events change the row list only inside work sent to the dispatcher service.
 * Typing text or focusing the text box opens the drop-down, and Escape is listened for only while
 * it is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.ComponentModel;

using sybelio;
using sybelio.Collections;
using Connecter.Model.BusinessObjects;
using System.Windows.Data;
using Connecter.Model.Items;
using Connecter.Input;
using System.Windows.Input;
using Connecter.Services;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels.ItemDetails
{
    internal class AddCustomPropertyViewModel : BaseViewModel
    {
        #region Model

        /// <summary>
        /// Every forwarded member reads through this parent, so it has to be assigned before
        /// anything in the constructor touches a service or the container.
        /// </summary>
        readonly CustomPropertiesDetailsViewModel mParent;

        #endregion

        #region ForwardedMembers

        internal IDispatcherService Dispatcher
        {
            get { return mParent.Dispatcher; }
        }

        internal IKeyboardService KeyboardService
        {
            get { return mParent.KeyboardService; }
        }

        internal IPopupNotificationsQueue PopupNotificationsQueue
        {
            get { return mParent.PopupNotificationsQueue; }
        }

        internal IItemCustomPropertiesManager ItemCustomPropertiesManager
        {
            get { return mParent.ItemCustomPropertiesManager; }
        }

        internal ICustomPropertyDefinitionsContainer CustomPropertyDefinitionsContainer
        {
            get { return mParent.CustomPropertyDefinitionsContainer; }
        }

        /// <summary>
        /// Set by the parent through ItemChanged and cleared by ResetState. Rows read it when their
        /// add command runs, and while it is null that command does nothing.
        /// </summary>
        internal IBaseItem Item { get; private set; }

        #endregion

        #region PresentationProperties

        bool mIsDropDownOpen;
        public bool IsDropDownOpen
        {
            get { return mIsDropDownOpen; }
            set
            {
                // Repeated values return here, so the Escape handler is registered once on each
                // open and unregistered once on each close, and the two calls stay paired.
                if (mIsDropDownOpen == value) { return; }

                mIsDropDownOpen = value;
                OnPropertyChanged("IsDropDownOpen");

                OnIsDropDownOpenChanged();
            }
        }

        void OnIsDropDownOpenChanged()
        {
            if (IsDropDownOpen)
            {
                KeyboardService.RegisterHandler(Key.Escape, OnEscapeKeyPressedHandler);
            }
            else
            {
                KeyboardService.UnregisterHandler(
                        Key.Escape, OnEscapeKeyPressedHandler);
            }
        }

        void OnEscapeKeyPressedHandler()
        {
            // Going through the setter also unregisters this same handler, because the flag
            // changes from true to false.
            IsDropDownOpen = false;
        }

        readonly ObservableCollectionEx<CustomPropertyDefinitionForAddViewModel> mDefinitions;
        readonly ListCollectionView mDefinitionsCollectionView;
        /// <summary>
        /// Holds every row in mDefinitions, but the bound UI sees only the rows that pass
        /// FilterDefinition.
        /// </summary>
        public ICollectionView Definitions
        {
            get { return mDefinitionsCollectionView; }
        }

        string mSearchString;
        public string SearchString
        {
            get { return mSearchString; }
            set
            {
                if (string.Equals(mSearchString, value)) { return; }

                mSearchString = value;
                OnPropertyChanged("SearchString");

                OnSearchStringChanged();
            }
        }

        void OnSearchStringChanged()
        {
            // The filter reads SearchString when it runs, so every row has to be tested again
            // after each change.
            mDefinitionsCollectionView.Refresh();

            // Non-empty text opens the drop-down. Clearing the text leaves it in whatever state it
            // was in.
            if (SearchString.IsNotNullOrEmpty())
            {
                IsDropDownOpen = true;
            }
        }

        bool mHasTextBoxFocus;
        public bool HasTextBoxFocus
        {
            get { return mHasTextBoxFocus; }
            set
            {
                if (mHasTextBoxFocus == value) { return; }

                mHasTextBoxFocus = value;
                OnPropertyChanged("HasTextBoxFocus");

                OnHasTextBoxFocusChanged();
            }
        }

        void OnHasTextBoxFocusChanged()
        {
            if (HasTextBoxFocus)
            {
                // Focus opens the drop-down, but losing focus never closes it.
                IsDropDownOpen = true;
            }
        }

        #endregion

        #region Commands

        public DelegateCommand ClearSearchCommand { get; private set; }
        void ClearSearchCommandAction()
        {
            // Uses the setter, so the view refreshes. FilterDefinition treats an empty string the
            // same as null and shows every row.
            SearchString = string.Empty;
        }


        #endregion

        public AddCustomPropertyViewModel(CustomPropertiesDetailsViewModel parent)
        {
            // Must come first, because the loop below reaches the container through mParent.
            mParent = parent;

            mDefinitions = new ObservableCollectionEx<CustomPropertyDefinitionForAddViewModel>();
            mDefinitionsCollectionView = new ListCollectionView(mDefinitions);
            // The filter is attached before any rows are added, so each row is tested as it
            // arrives.
            mDefinitionsCollectionView.Filter = FilterDefinition;

            // Commands
            this.ClearSearchCommand
                    = new DelegateCommand(ClearSearchCommandAction);

            // Builds rows from the definitions present now. The EntitiesLoaded handler then
            // replaces them with the full loaded set.
            foreach (var definition in CustomPropertyDefinitionsContainer)
            {
                mDefinitions.Add(new CustomPropertyDefinitionForAddViewModel(this, definition));
            }

            // These subscriptions are made after the initial fill. The loaded handler removes
            // itself, so it only reacts once.
            CustomPropertyDefinitionsContainer.EntitiesLoaded += OnCustomPropertyDefinitionsContainerEntitiesLoadedEventHandler;
            CustomPropertyDefinitionsContainer.EntitiesAdded += CustomPropertyDefinitionsContainerEntitiesAddedEventHandler;
            CustomPropertyDefinitionsContainer.EntitiesRemoved += OnCustomPropertyDefinitionsContainerEntitiesRemovedEventHandler;
        }

        internal void ItemChanged(IBaseItem item)
        {
            this.Item = item;
        }

        internal void ResetState()
        {
            // Returns without change when no item is set.
            if (this.Item == null) { return; }
            this.Item = null;
        }

        bool FilterDefinition(object obj)
        {
            // With an empty or null search, every row passes. Otherwise a row passes only when its
            // Name contains the search text. For example, a search of "Size" keeps "Page Size" and
            // drops "Color".
            return SearchString.IsNullOrEmpty()
                    || ((CustomPropertyDefinitionForAddViewModel)obj).Name.Contains(SearchString, true);
        }


        #region Internal

        /// <summary>
        /// Each row is disposed before the list is emptied, just as the removal handler disposes
        /// the rows it drops.
        /// </summary>
        void ClearDefinitions()
        {
            foreach (var viewModel in mDefinitions)
            {
                viewModel.Dispose();
            }

            mDefinitions.Clear();
        }

        /// <summary>
        /// Nothing checks for duplicates here, so a definition that already has a row gets a second
        /// one.
        /// </summary>
        void AddDefinitions(IEnumerable<ICustomPropertyDefinition> definitions)
        {
            foreach (var definition in definitions)
            {
                mDefinitions.Add(new CustomPropertyDefinitionForAddViewModel(this, definition));
            }
        }

        void OnCustomPropertyDefinitionsContainerEntitiesLoadedEventHandler(object sender, SingleValueEventArgs<IEnumerable<ICustomPropertyDefinition>> e)
        {
            // One-shot: any later EntitiesLoaded event is ignored.
            CustomPropertyDefinitionsContainer.EntitiesLoaded -= OnCustomPropertyDefinitionsContainerEntitiesLoadedEventHandler;

            Dispatcher.SendWorkAsync(
                new Action(delegate
                {
                    // Clearing first stops the rows built in the constructor from being duplicated
                    // by the full loaded set.
                    ClearDefinitions();
                    AddDefinitions(e.Value);
                })
                , DispatcherPriority.Normal);
        }

        void CustomPropertyDefinitionsContainerEntitiesAddedEventHandler(object sender, SingleValueEventArgs<IEnumerable<ICustomPropertyDefinition>> e)
        {
            Dispatcher.SendWorkAsync(
                new Action(delegate
                {
                    AddDefinitions(e.Value);
                })
                , DispatcherPriority.Normal);
        }

        void OnCustomPropertyDefinitionsContainerEntitiesRemovedEventHandler(object sender, SingleValueEventArgs<IEnumerable<ICustomPropertyDefinition>> e)
        {
            Dispatcher.SendWorkAsync(
                new Action(delegate
                {
                    foreach (var definition in e.Value)
                    {
                        // Rows are matched by reference, not by value. A definition with no
                        // matching row is skipped, and at most one row is removed for each
                        // definition.
                        var viewModel = mDefinitions.FirstOrDefault(d => object.ReferenceEquals(d.Definition, definition));
                        if(viewModel != null)
                        {
                            // The row leaves the collection before it is disposed, so the view
                            // stops showing it first.
                            mDefinitions.Remove(viewModel);
                            viewModel.Dispose();
                        }
                    }
                })
                , DispatcherPriority.Normal);
        }




        #endregion
    }
}
