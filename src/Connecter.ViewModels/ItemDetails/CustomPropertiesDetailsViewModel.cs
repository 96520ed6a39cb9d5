/*
 * Runs the custom properties panel of the item details area on top of ItemDetailsViewModelBase. It
 * stores the injected services and creates the add and remove child view models, which read those
 * services back through it. When the panel shows an item, the item is passed to the holder
 * property and to both children, but only if the manager reports the feature as available.
 * ResetState clears the holder and both children. HasCustomProperties is recalculated on show, on
 * reset and whenever the item reports a CustomProperties change. The same file defines the row
 * view models: one per definition for adding and one per property instance for removing. Each row
 * runs an async manager call and handles its own failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.ComponentModel;

using sybelio.Collections;
using Connecter.Model.BusinessObjects;
using Connecter.Input;
using Connecter.Services;
using Connecter.Model.Items;

namespace Connecter.ViewModels.ItemDetails
{
    internal class CustomPropertiesDetailsViewModel : ItemDetailsViewModelBase
    {
        #region Presentation Properties

        internal IDispatcherService Dispatcher
        {
            get { return mDispatcherService; }
        }

        internal IKeyboardService KeyboardService { get; private set; }

        internal IPopupNotificationsQueue PopupNotificationsQueue { get; private set; }

        internal IItemCustomPropertiesManager ItemCustomPropertiesManager { get; private set; }

        internal ICustomPropertyDefinitionsContainer CustomPropertyDefinitionsContainer { get; private set; }

        public bool CanManageCustomProperties
        {
            // Reads the manager's permission flag on every get. No change notification is raised
            // for it here.
            get { return this.ItemCustomPropertiesManager.HasPermissionsToManageItemProperties; }
        }

        string mDisabledFeatureText;
        public string DisabledFeatureText
        {
            get { return mDisabledFeatureText; }
            set
            {
                if (string.Equals(mDisabledFeatureText, value)) { return; }

                mDisabledFeatureText = value;
                OnPropertyChanged("DisabledFeatureText");
            }
        }

        bool mHasCustomProperties;
        public bool HasCustomProperties
        {
            get { return mHasCustomProperties; }
            set
            {
                if (mHasCustomProperties == value) { return; }

                mHasCustomProperties = value;
                OnPropertyChanged("HasCustomProperties");
            }
        }

        IBaseItem mCustomPropertiesHolder;
        public IBaseItem CustomPropertiesHolder
        {
            get { return mCustomPropertiesHolder; }
            set
            {
                // No equality check, so every set raises a change notification, even a repeated
                // null.
                mCustomPropertiesHolder = value;
                OnPropertyChanged("CustomPropertiesHolder");
            }
        }

        public AddCustomPropertyViewModel AddCustomPropertyViewModel { get; private set; }
        public RemoveCustomPropertyViewModel RemoveCustomPropertyViewModel { get; private set; }

        #endregion

        /// <summary>Initializes a new instance of the <see cref="CustomPropertiesDetailsViewModel"/> class.</summary>
        /// <param name="dispatcherService">The value that will get assigned to the <see cref="IDispatcherService"/>.</param>
        public CustomPropertiesDetailsViewModel(IKeyboardService keyboardService, IDispatcherService dispatcherService,
                IPopupNotificationsQueue popupNotificationsQueue,
                IItemCustomPropertiesManager itemCustomPropertiesManager,
                ICustomPropertyDefinitionsContainer customPropertyDefinitionsContainer)
            : base("CUSTOM PROPERTIES", dispatcherService)
        {
            // All services are stored before the children are built at 364. The add child's
            // constructor reads the definitions container through this instance.
            this.KeyboardService = keyboardService;
            this.PopupNotificationsQueue = popupNotificationsQueue;
            this.ItemCustomPropertiesManager = itemCustomPropertiesManager;
            this.CustomPropertyDefinitionsContainer = customPropertyDefinitionsContainer;

            this.AddCustomPropertyViewModel = new AddCustomPropertyViewModel(this);
            this.RemoveCustomPropertyViewModel = new RemoveCustomPropertyViewModel(this);

            //Only initialize these things if the feature is not supported
            if (!itemCustomPropertiesManager.IsAvailable)
            {
                // When the feature is unavailable, only this text is set. The children still
                // exist, but ShowItemProperties returns early, so they never receive an item.
                this.DisabledFeatureText =
                    "Get this feature with Connecter Server.";
            }

        }

        #region Logic

        protected override bool CanShowItemProperties(IBaseItem item)
        {
            // Every item is accepted, so the panel becomes visible for any non-null selection.
            // Availability is checked later, in ShowItemProperties.
            return true;
        }

        protected override void ResetState()
        {
            CustomPropertiesHolder = null;

            AddCustomPropertyViewModel.ResetState();
            RemoveCustomPropertyViewModel.ResetState();

            // Reads the base Item as it is at the moment of the call.
            RefreshHasCustomProperties();
        }

        protected override void ShowItemProperties()
        {
            if (!ItemCustomPropertiesManager.IsAvailable)
            {
                // The holder and children keep the nulls left by ResetState, and
                // HasCustomProperties is not recalculated.
                return;
            }

            CustomPropertiesHolder = Item;

            // Both children receive the same item. Add rows read it later through their parent's
            // Item.
            this.AddCustomPropertyViewModel.ItemChanged(Item);
            this.RemoveCustomPropertyViewModel.ItemChanged(Item);

            RefreshHasCustomProperties();
        }

        protected override void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnItemPropertyChanged(sender, e);

            // Only the CustomProperties name matters here. The base has already dispatched this
            // call, and BeginInvoke queues the recount for a later dispatcher turn.
            if (e.PropertyName == "CustomProperties")
            {
                this.Dispatcher.BeginInvoke(
                    new Action(delegate
                    {
                        RefreshHasCustomProperties();
                    }));
            }
        }

        #region Internal


        void RefreshHasCustomProperties()
        {
            if (Item == null)
            {
                HasCustomProperties = false;
            }
            else
            {
                // True when the item holds at least one custom property. For example, an item with
                // zero properties gives false.
                HasCustomProperties = Item.CustomProperties.Any();
            }
        }

        #endregion

        #endregion

    }

    #region ViewModels

    /// <summary>
    /// One row in the add drop-down for each definition. Its add command targets whatever item is
    /// current when it runs.
    /// </summary>
    internal class CustomPropertyDefinitionForAddViewModel : BaseViewModel
    {
        #region Model

        readonly AddCustomPropertyViewModel mParent;

        #endregion

        #region ForwardedMembers

        internal ICustomPropertyDefinition Definition { get; private set; }

        internal IPopupNotificationsQueue PopupNotificationsQueue
        {
            get { return mParent.PopupNotificationsQueue; }
        }

        internal IItemCustomPropertiesManager ItemCustomPropertiesManager
        {
            get { return mParent.ItemCustomPropertiesManager; }
        }

        internal IBaseItem Item
        {
           // Read at execution time, so a row created before a selection still adds to the item
           // that is current when it is clicked.
           get { return mParent.Item; }
        }

        #endregion

        #region PresentationProperties

        public string Name
        {
            get { return Definition.Name; }
        }

        #endregion

        #region Commands

        public sybelio.Presentation.WPF.Commands.DelegateCommand AddPropertyInstanceCommand { get; private set; }
        /// <summary>
        /// Because this method is async void, the catch below is the only place where a failed add
        /// is handled. The failure is logged and a popup is queued. With no item set, nothing
        /// happens and no message is shown.
        /// </summary>
        async void AddPropertyInstanceCommandAction()
        {
            try
            {
                if (Item != null)
                {
                    await ItemCustomPropertiesManager.AddCustomPropertyToItemAsync(Item, Definition);
                }
            }
            catch (Exception ex)
            {
                sybelio.Diagnostics.Log.Error(ex, "Error while adding property to item");
                PopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
        }

        #endregion

        public CustomPropertyDefinitionForAddViewModel(AddCustomPropertyViewModel parent, ICustomPropertyDefinition definition)
        {
            mParent = parent;
            this.Definition = definition;

            //Commands
            this.AddPropertyInstanceCommand = new sybelio.Presentation.WPF.Commands.DelegateCommand(AddPropertyInstanceCommandAction);
        }
    }

    /// <summary>
    /// One removable row for each property instance. Name comes from the instance's definition.
    /// </summary>
    internal class CustomPropertyForRemoveViewModel : BaseViewModel, IContainName
    {
        #region Model

        readonly RemoveCustomPropertyViewModel mParent;

        #endregion

        #region ForwardedMembers

        internal IPopupNotificationsQueue PopupNotificationsQueue
        {
            get { return mParent.PopupNotificationsQueue; }
        }

        internal IItemCustomPropertiesManager ItemCustomPropertiesManager
        {
            get { return mParent.ItemCustomPropertiesManager; }
        }

        internal IBaseItem Item
        {
           get { return mParent.Item; }
        }

        internal ICustomPropertyInstance PropertyInstance { get; private set; }

        #endregion

        #region PresentationProperties

        public string Name
        {
            get { return PropertyInstance.Definition.Name; }
        }

        #endregion

        #region Commands

        public sybelio.Presentation.WPF.Commands.DelegateCommand RemoveCommand { get; private set; }
        async void RemoveCommandAction()
        {
            try
            {
                if (Item != null)
                {
                    await ItemCustomPropertiesManager.RemoveCustomPropertyFromItemAsync(Item, PropertyInstance);
                    // The parent is asked to drop this row only after the awaited removal finishes
                    // without throwing. If the removal fails, the row stays.
                    mParent.Remove(this);
                }
            }
            catch (Exception ex)
            {
                sybelio.Diagnostics.Log.Error(ex, "Error while removing property from item");
                PopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
        }

        #endregion

        public CustomPropertyForRemoveViewModel(RemoveCustomPropertyViewModel parent, ICustomPropertyInstance propertyInstance)
        {
            mParent = parent;

            //Commands
            this.RemoveCommand = new sybelio.Presentation.WPF.Commands.DelegateCommand(RemoveCommandAction);

            this.PropertyInstance = propertyInstance;
        }
    }

    #endregion
}
