/*
 * Base class for the item-details panels. On each selection change it clears the property strings,
 * lets the subclass reset its state and detaches from the previous item. It then takes the first
 * item of the last selected element. If the subclass accepts that item, the base subscribes to its
 * change events and asks the subclass to show it; otherwise the panel is hidden. Property changes
 * from the item and from its file description reach the overridable hooks through the dispatcher
 * service. Deactivation resets the state and hides the panel.
 */
using System;
using System.Windows.Threading;
using System.ComponentModel;

using sybelio.Collections;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using System.Windows.Data;
using Connecter.Services;
using Connecter.Input;

namespace Connecter.ViewModels.ItemDetails
{
    /// <summary>Provides the base implementation for the item details view models.</summary>
    internal abstract class ItemDetailsViewModelBase : BaseViewModel, IItemDetailsViewModel
    {
        #region State

        protected readonly IDispatcherService mDispatcherService;

        #endregion

        #region PresentationProperties

        string mTitle;
        public string Title
        {
            get { return mTitle; }
            set
            {
                if (string.Equals(mTitle, value)) { return; }

                mTitle = value;
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Protected so that subclasses can fill it. The UI sees it through the Properties view.
        /// </summary>
        protected readonly ObservableCollectionEx<string> mProperties;
        readonly ListCollectionView mPropertiesCollectionView;
        public ICollectionView Properties
        {
            get { return mPropertiesCollectionView; }
        }

        bool mIsVisible;
        public bool IsVisible
        {
            get { return mIsVisible; }
            protected set
            {
                if (mIsVisible == value) { return; }

                mIsVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        #endregion

        #region Internal

        /// <summary>
        /// Assigned only in SelectionChanged. It is null whenever no item is shown.
        /// </summary>
        protected IBaseItem Item { get; private set; }

        #endregion

        #region Custom Logic

        /// <summary>Initializes a new instance of the <see cref="ItemDetailsViewModelBase"/> class.</summary>
        /// <param name="title">The value that will get assigned to the <see cref="Title"/>.</param>
        /// <param name="dispatcherService">The value that will get assigned to the <see cref="IDispatcherService"/>.</param>
        public ItemDetailsViewModelBase(string title, IDispatcherService dispatcherService)
        {
            mTitle = title;
            mDispatcherService = dispatcherService;
            mProperties = new ObservableCollectionEx<string>();
            mPropertiesCollectionView = new ListCollectionView(mProperties);
        }

        public void SelectionChanged(ItemsSelectionSnapshot selectionSnapshot)
        {
            // These run while Item still refers to the previous item, so a subclass's ResetState
            // can still read it.
            mProperties.Clear();
            ResetState();

            if (this.Item != null)
            {
                // Both handlers are removed together, matching how they are added, so the old item
                // stops calling into this panel.
                this.Item.PropertyChanged -= OnItemPropertyChangedEventHandler;
                this.Item.FileDescription.PropertyChanged -= OnFileDescriptionPropertyChangedEventHandler;
                this.Item = null;
            }

            var item = selectionSnapshot.TryGetFirstItemFromLastSelectedElement();
            // With a null or refused item, Item stays null and ShowItemProperties is skipped.
            if (item == null || !CanShowItemProperties(item))
            {
                //item not suported
                IsVisible = false;
            }
            else
            {
                this.Item = item;
                this.Item.PropertyChanged += OnItemPropertyChangedEventHandler;
                // The subscriptions are made before ShowItemProperties, so changes raised while
                // the item is being shown are still caught.
                this.Item.FileDescription.PropertyChanged += OnFileDescriptionPropertyChangedEventHandler;

                IsVisible = true;
                ShowItemProperties();
            }

            // Runs in every case, whether the item was shown or hidden.
            OnSelectionChanged(selectionSnapshot);
        }

        public void PanelActivated()
        {
            OnPanelActivated();
        }

        public void PanelDeactivated()
        {
            // Item and its subscriptions stay in place until the next SelectionChanged.
            ResetState();
            IsVisible = false;
            OnPanelDeactivated();
        }

        protected abstract void ResetState();

        protected abstract bool CanShowItemProperties(IBaseItem item);
        protected abstract void ShowItemProperties();

        protected virtual void OnPanelActivated() { }
        protected virtual void OnPanelDeactivated() { }

        protected virtual void OnSelectionChanged(ItemsSelectionSnapshot selectionSnapshot) { }

        protected virtual void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e) { }
        protected virtual void OnFileDescriptionPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        void OnItemPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            mDispatcherService.BeginInvoke(new Action(
                delegate
                {
                    // Checked when the queued work actually runs. If the selection cleared Item in
                    // the meantime, the change is dropped.
                    if (this.Item == null) { return; }
                    OnItemPropertyChanged(sender, e);
                }));
        }

        void OnFileDescriptionPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            mDispatcherService.BeginInvoke(new Action(
                delegate
                {
                    OnFileDescriptionPropertyChanged(sender, e);
                }));
        }


        #endregion Custom Logic
    }
}
