/*
 * Lets the user pick a custom property definition from a searchable, name-sorted drop-down list,
 * enter a value for it, and add that property to a set of items. Initialize must run first: it
 * checks availability and then permissions, closes the window if either check fails, and otherwise
 * stores the items and wraps each definition in a CustomPropertyDefinitionForAddViewModel. Picking
 * an entry calls back into SetCurrentDefinition, which creates the CustomPropertyViewModel being
 * edited. AddCommand hands that instance's definition and value to the manager asynchronously and
 * reports the outcome as a popup notification. Typing, focusing or left-clicking the text box
 * opens the drop-down, and Escape closes it while it is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Connecter.Composition;
using Connecter.Input;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;


namespace Connecter.ViewModels.CustomProperties
{
    /// <summary>
    /// With the NonShared creation policy each import gets its own instance, so the items, search
    /// text and drop-down state belong to a single window.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("AddCustomPropertiesToItemsViewModel")]
    internal class AddCustomPropertiesToItemsViewModel : WindowAwareViewModelBase, IInitializableViewModel<IEnumerable<IBaseItem>>
    {
        [ImportingConstructor]
        public AddCustomPropertiesToItemsViewModel(
            IMessageDialog messageDialog, IKeyboardService keyboardService, IPopupNotificationsQueue popupNotificationsQueue,
            IItemCustomPropertiesManager itemCustomPropertiesManager,
            ICustomPropertyDefinitionsContainer customPropertyDefinitionsContainer)
        {
            mMessageDialog = messageDialog;
            mKeyboardService = keyboardService;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mItemCustomPropertiesManager = itemCustomPropertiesManager;
            mCustomPropertyDefinitionsContainer = customPropertyDefinitionsContainer;

            // The raw collection only stores wrappers; the ListCollectionView built over it is
            // what Definitions exposes, so bound lists see the sorted and filtered order.
            mDefinitions = new ObservableCollectionEx<CustomPropertyDefinitionForAddViewModel>();
            mDefinitionsCollectionView = new ListCollectionView(mDefinitions);
            mDefinitionsCollectionView.CustomSort = IContainNameComparer.Instance;
            mDefinitionsCollectionView.Filter = FilterDefinition;

            AddCommand = new DelegateCommand(AddCommandAction);
            ClearSearchCommand = new DelegateCommand(ClearSearchCommandAction);
        }

        public bool IsDropDownOpen
        {
            get { return mIsDropDownOpen; }
            set
            {
                // Returning early on an unchanged value also stops the Escape handler from being
                // registered or unregistered twice for the same state.
                if (mIsDropDownOpen == value)
                    return;
                mIsDropDownOpen = value;
                OnPropertyChanged("IsDropDownOpen");
                OnIsDropDownOpenChanged();
            }
        }
        private void OnIsDropDownOpenChanged()
        {
            // Escape is claimed only while the list is open, and every open is paired with an
            // unregister on close, so at other times Escape reaches other handlers.
            if (IsDropDownOpen)
                mKeyboardService.RegisterHandler(Key.Escape, OnEscapeKeyPressedHandler);
            else
                mKeyboardService.UnregisterHandler(Key.Escape, OnEscapeKeyPressedHandler);
        }

        private void OnEscapeKeyPressedHandler()
        {
            IsDropDownOpen = false;
        }


        public ICollectionView Definitions
        {
            get { return mDefinitionsCollectionView; }
        }


        public CustomPropertyViewModel CustomPropertyViewModel
        {
            get { return mCustomPropertyViewModel; }
            set
            {
                // No equality check here, so every assignment raises a change notification,
                // including setting it to null to clear the editor.
                mCustomPropertyViewModel = value;
                OnPropertyChanged("CustomPropertyViewModel");
            }
        }


        public string SearchString
        {
            get { return mSearchString; }
            set
            {
                // The static String.Equals treats two nulls as equal, so assigning null to a null
                // search string does nothing.
                if (String.Equals(mSearchString, value))
                    return;
                mSearchString = value;
                OnPropertyChanged("SearchString");
                OnSearchStringChanged();
            }
        }
        private void OnSearchStringChanged()
        {
            // Refresh reruns FilterDefinition on every definition. A non-empty search opens the
            // list; clearing the search, as ClearSearchCommand does, leaves the list open or
            // closed as it was.
            mDefinitionsCollectionView.Refresh();

            if (StringUtil.IsNotNullOrEmpty(SearchString))
            {
                IsDropDownOpen = true;
            }
        }

        public bool HasTextBoxFocus
        {
            get { return mHasTextBoxFocus; }
            set
            {
                if (mHasTextBoxFocus == value)
                    return;

                mHasTextBoxFocus = value;
                OnPropertyChanged("HasTextBoxFocus");
                OnHasTextBoxFocusChanged();
            }
        }
        private void OnHasTextBoxFocusChanged()
        {
            // Only gaining focus opens the list; losing focus does not close it.
            if(HasTextBoxFocus)
            {
                IsDropDownOpen = true;
            }
        }
        public bool IsMouseLeftButtonDownOnTextBox
        {
            get { return mIsMouseLeftButtonDownOnTextBox; }
            set
            {
                if (mIsMouseLeftButtonDownOnTextBox == value)
                    return;
                mIsMouseLeftButtonDownOnTextBox = value;
                OnPropertyChanged("IsMouseLeftButtonDownOnTextBox");
                OnIsMouseLeftButtonDownOnTextBoxChanged();
            }
        }
        private void OnIsMouseLeftButtonDownOnTextBoxChanged()
        {
            if (IsMouseLeftButtonDownOnTextBox)
            {
                IsDropDownOpen = true;
            }
        }

        public DelegateCommand ClearSearchCommand { get; private set; }
        private void ClearSearchCommandAction()
        {
            SearchString = String.Empty;
        }


        public DelegateCommand AddCommand { get; private set; }
        private async void AddCommandAction()
        {
            // The method is async void, so the catch is the only place its failures are seen; they
            // are logged and turned into a generic error popup.
            try
            {
                // With no definition picked, the command does nothing.
                if (CustomPropertyViewModel != null)
                {
                    // The instance is taken before the editor is cleared, so the editor empties at
                    // once, before the await; if the add fails, the entered value is not restored.
                    var propertyInstance = CustomPropertyViewModel.PropertyInstance;
                    CustomPropertyViewModel = null;

                    await mItemCustomPropertiesManager.AddCustomPropertyToItemsAsync(mItems, propertyInstance.Definition, propertyInstance.Value);

                    mPopupNotificationsQueue.PushNotification("Property successfully added.");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while adding custom properties");
                mPopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
        }

        private bool FilterDefinition(object obj)
        {
            // An empty or null search keeps every definition. The cast holds because the view is
            // built only over mDefinitions.
            return StringUtil.IsNullOrEmpty(SearchString) || ((CustomPropertyDefinitionForAddViewModel)obj).Name.Contains(SearchString, true);
        }

        public void Initialize(IEnumerable<IBaseItem> items)
        {
            // Availability is checked before permissions. The message is shown without awaiting
            // it, the window is closed, and mItems stays null.
            if (!mItemCustomPropertiesManager.IsAvailable)
            {
                mMessageDialog.ShowCustomPropertiesNotAvailableMessageAsync();
                CloseWindow();
                return;
            }

            if (!mItemCustomPropertiesManager.HasPermissionsToManageItemProperties)
            {
                mMessageDialog.ShowInsufficientPermissionsAync();
                CloseWindow();
                return;
            }

            mItems = items;

            foreach (var definition in mCustomPropertyDefinitionsContainer)
            {
                mDefinitions.Add(new CustomPropertyDefinitionForAddViewModel(this, definition));
            }
        }

        internal void SetCurrentDefinition(ICustomPropertyDefinition definition)
        {
            // Each pick builds a new instance with a fresh GUID, which replaces any value the user
            // had entered for a previously picked definition.
            CustomPropertyViewModel = new CustomPropertyViewModel(definition.CreatePropertyInstance(1, GuidGenerator.NewGuid()));
        }


        private readonly ICustomPropertyDefinitionsContainer mCustomPropertyDefinitionsContainer;
        private readonly IItemCustomPropertiesManager mItemCustomPropertiesManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly IKeyboardService mKeyboardService;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        /// <summary>
        /// Stays null until Initialize passes both checks; AddCommandAction passes it to the
        /// manager as is.
        /// </summary>
        private IEnumerable<IBaseItem> mItems;
        private bool mIsDropDownOpen;
        private readonly ObservableCollectionEx<CustomPropertyDefinitionForAddViewModel> mDefinitions;
        private readonly ListCollectionView mDefinitionsCollectionView;
        private CustomPropertyViewModel mCustomPropertyViewModel;
        private string mSearchString;
        private bool mHasTextBoxFocus;
        private bool mIsMouseLeftButtonDownOnTextBox;
    }
}
