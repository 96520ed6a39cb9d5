/*
 * Backs a drop-down that lists an item's custom properties so they can be removed. The list is
 * filled from the parent's custom properties holder each time the drop-down opens and cleared when
 * it closes, and a collection view shows it sorted by name. ItemChanged attaches to the item's
 * property-added and property-removed events and ResetState detaches them, so the two calls must
 * be paired for each item. The event handlers recompute CanRemoveProperties on the dispatcher when
 * the application is idle. Any change to CanRemoveProperties closes the drop-down, which also
 * empties the list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using sybelio;
using sybelio.Collections;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels.ItemDetails
{
    /// <summary>
    /// ViewModel for the tool section that allows removing item's custom properties.
    /// </summary>
	internal class RemoveCustomPropertyViewModel : BaseViewModel
    {
        #region Constructor

        public RemoveCustomPropertyViewModel(CustomPropertiesDetailsViewModel parent)
        {
            this.mParent = parent;
            this.mProperties = new ObservableCollectionEx<CustomPropertyForRemoveViewModel>();
            this.mPropertiesCollectionView = new ListCollectionView(this.mProperties);
            // Setting CustomSort on the view orders the rows by name without reordering the
            // underlying collection.
            this.mPropertiesCollectionView.CustomSort = IContainNameComparer.Instance;
        }

		#endregion

        #region Private Fields

        private readonly CustomPropertiesDetailsViewModel mParent;
        private bool mIsDropDownOpen;
        private readonly ObservableCollectionEx<CustomPropertyForRemoveViewModel> mProperties;
        private readonly ListCollectionView mPropertiesCollectionView;
        private bool mCanRemoveProperties;

        #endregion

        #region Properties

        internal IDispatcherService Dispatcher => this.mParent.Dispatcher;
        internal IPopupNotificationsQueue PopupNotificationsQueue => this.mParent.PopupNotificationsQueue;
        internal IItemCustomPropertiesManager ItemCustomPropertiesManager => this.mParent.ItemCustomPropertiesManager;

        internal IBaseItem Item { get; private set; }

        public bool IsDropDownOpen
        {
            get { return this.mIsDropDownOpen;}
            set
            {
                if (this.mIsDropDownOpen == value)
                    return;

                this.mIsDropDownOpen = value;
                this.OnPropertyChanged(nameof(this.IsDropDownOpen));
                // Runs after the notification, so the list contents follow the new open state.
                this.OnIsDropDownOpenChanged();
            }
        }

        private void OnIsDropDownOpenChanged()
        {
            if (this.IsDropDownOpen)
            {
                // Rows come from the parent's holder, not from Item. Because closing clears the
                // list, each opening builds fresh rows and no duplicates build up.
                foreach (var customProperty in this.mParent.CustomPropertiesHolder.CustomProperties)
                {
                    this.mProperties.Add(new CustomPropertyForRemoveViewModel(this, customProperty));
                }
            }
            else
            {
                this.mProperties.Clear();
            }
        }

        public ICollectionView Properties => this.mPropertiesCollectionView;

        public bool CanRemoveProperties
        {
            get
            {
                return this.mCanRemoveProperties;
            }
            set
            {
                if (this.mCanRemoveProperties == value)
                    return;

                this.mCanRemoveProperties = value;

                this.OnPropertyChanged(nameof(this.CanRemoveProperties));
                this.OnCanRemovePropertiesChanged();
            }
        }

        private void OnCanRemovePropertiesChanged()
        {
            //Whenever the availability of custom properties changes, make sure dropdown button is closed.
            //This is needed because dropdown button is not necessary close by itself if all items inside dropdown are removed in order to make dropdown empty.
            this.IsDropDownOpen = false;
        }

        #endregion
        #region Internal Api

        /// <summary>
        /// Item must not be null. Nothing here detaches from a previous item, so ResetState has to
        /// be called before switching items, or the old item's events keep reaching this view
        /// model.
        /// </summary>
        internal void ItemChanged(IBaseItem item)
        {
            this.Item = item;
            // The flag is refreshed before subscribing, so its first value reflects the item's
            // current properties.
            this.RefreshCanRemoveProperties();
            this.Item.CustomPropertiesAdded += this.OnItemCustomPropertyAddedEventHandler;
            this.Item.CustomPropertiesRemoved += this.OnItemCustomPropertyRemovedEventHandler;
        }

        internal void ResetState()
        {
            // A second call, or a call before any ItemChanged, does nothing.
            if (this.Item == null)
                return;

            // Closing first clears the rows while the item is still attached.
            this.IsDropDownOpen = false;
            this.Item.CustomPropertiesAdded -= this.OnItemCustomPropertyAddedEventHandler;
            this.Item.CustomPropertiesRemoved -= this.OnItemCustomPropertyRemovedEventHandler;
            this.Item = null;
        }

        /// <summary>
        /// Removes only the row from the open list; CanRemoveProperties changes later, when the
        /// item raises its removed event.
        /// </summary>
        internal void Remove(CustomPropertyForRemoveViewModel vm)
        {
            this.mProperties.Remove(vm);
        }

        #endregion

		#region Private Functions

        private void RefreshCanRemoveProperties()
        {
            // While no item is set, the flag keeps its last value. If the item has no custom
            // properties, the flag becomes false, which closes the drop-down.
            if (this.Item != null)
            {
                this.CanRemoveProperties = this.Item.CustomProperties.Any();
            }
        }


        #endregion

        #region Event Handlers

        private void OnItemCustomPropertyAddedEventHandler(object sender, SingleValueEventArgs<IEnumerable<ICustomPropertyInstance>> e)
        {
            // Item is read only when the idle callback runs, so if ResetState ran in between, Item
            // is null and the refresh does nothing.
            this.Dispatcher.OnApplicationIdle(() =>
            {
                this.RefreshCanRemoveProperties();
            });
        }

        private void OnItemCustomPropertyRemovedEventHandler(object sender, SingleValueEventArgs<IEnumerable<ICustomPropertyInstance>> e)
        {
            this.Dispatcher.OnApplicationIdle(() =>
            {
                this.RefreshCanRemoveProperties();
            });
        }
		#endregion

    }
}
