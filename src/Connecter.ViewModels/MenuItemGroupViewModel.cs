/*
 * Presents a menu item group to the view. It wraps each of the group's items in a
 * MenuItemViewModel inside a collection view and exposes a single IsVisible flag. The flag is true
 * only when the group itself is visible and at least one of its items is visible. It is recomputed
 * whenever the group or any item raises IsVisibleChanged, and handlers attached in the constructor
 * are detached in OnDispose.
 */
using Connecter.UI;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace Connecter.ViewModels
{
    internal class MenuItemGroupViewModel : BaseViewModel
    {
        #region Fields
        private Boolean mShowSeperatorAfterGroup;
        private Boolean mIsLast;

        private Boolean mIsVisible;
        #endregion

        #region Properties
        public IMenuItemGroup Group { get; private set; }

        public ICollectionView MenuItems { get; private set; }

        public Boolean ShowSeperatorAfterGroup
        {
            get { return this.mShowSeperatorAfterGroup; }
            private set
            {
                if (this.mShowSeperatorAfterGroup == value)
                    return;

                this.mShowSeperatorAfterGroup = value;
                OnPropertyChanged("ShowSeperatorAfterGroup");
            }
        }

        public Boolean IsLast
        {
            get { return this.mIsLast; }
            set
            {
                if (this.mIsLast == value)
                    return;

                this.mIsLast = value;
                OnPropertyChanged("IsLast");
            }
        }

        public Boolean IsVisible
        {
            get { return this.mIsVisible; }
            private set
            {
                if (this.mIsVisible == value)
                    return;

                this.mIsVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        //Propagatable properties
        public Double OrderingPriority { get { return this.Group.OrderingPriority; } }
        #endregion

        #region Construction
        public MenuItemGroupViewModel(IMenuItemGroup group)
        {
            this.Group = group;
            this.Group.IsVisibleChanged += OnGroupIsVisibleChangedEventHandler;

            // The wrapper list is built once from Group.MenuItems at construction.
            this.MenuItems = new ListCollectionView(group.MenuItems.Select(i => new MenuItemViewModel(i)).ToList());

            // Subscribes on the underlying model items, not the wrappers, so visibility is read
            // straight from the model.
            foreach (var item in this.Group.MenuItems)
            {
                item.IsVisibleChanged += OnMenuItemIsVisibleChangedEventHandler;
            }

            // Sets the initial value; the backing field starts false, so a visible group raises
            // IsVisible during construction.
            RefreshIsVisible();
        }
        #endregion

        #region Methods
        private void RefreshIsVisible()
        {
            // For example, a visible group whose three items are all hidden yields false, and a
            // group with no items is hidden as well.
            IsVisible = Group.IsVisible && Group.MenuItems.Any(i => i.IsVisible);
        }
        #endregion

        #region EventHandlers
        private void OnMenuItemIsVisibleChangedEventHandler(Object sender, EventArgs e)
        {
            RefreshIsVisible();
        }

        private void OnGroupIsVisibleChangedEventHandler(Object sender, EventArgs e)
        {
            RefreshIsVisible();
        }
        #endregion

        #region IDisposable
        protected override void OnDispose()
        {
            base.OnDispose();

            // Detaches from the same group and items the constructor subscribed to, so their event
            // handlers no longer hold this view model.
            this.Group.IsVisibleChanged -= OnGroupIsVisibleChangedEventHandler;

            foreach (var item in this.Group.MenuItems)
            {
                item.IsVisibleChanged -= OnMenuItemIsVisibleChangedEventHandler;
            }
        }
        #endregion
    }
}
