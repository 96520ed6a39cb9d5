/*
 * Adapts a single IMenuItem for binding. Its properties read straight through to the model, and
 * IsChecked also writes through. The model's IsCheckedChanged, IsVisibleChanged and
 * IsEnabledChanged events are raised again as PropertyChanged for the matching property, and
 * OnDispose removes those handlers.
 */
using System;
using Connecter.UI;

namespace Connecter.ViewModels
{
    internal class MenuItemViewModel : BaseViewModel
    {
        #region Fields
        private readonly IMenuItem mMenuItem;
        #endregion

        #region Properties
        public IMenuItem MenuItem { get { return this.mMenuItem; } }

        public String DisplayName { get { return this.mMenuItem.DisplayName; } }

        public Boolean IsVisible { get { return this.mMenuItem.IsVisible; } }

        /// <summary>
        /// The setter raises no notification itself; the view updates when the model raises
        /// IsCheckedChanged.
        /// </summary>
        public Boolean IsChecked { get { return this.mMenuItem.IsChecked; } set { this.mMenuItem.IsChecked = value; } }

        public Boolean IsEnabled { get { return this.mMenuItem.IsEnabled; } }
        #endregion

        #region Construction
        public MenuItemViewModel(IMenuItem menuItem)
        {
            this.mMenuItem = menuItem;
            // Each model event maps to exactly one property name, so a change in the model
            // refreshes only that binding.
            this.mMenuItem.IsCheckedChanged += OnMenuItemIsCheckedChangedEventHandler;
            this.mMenuItem.IsVisibleChanged += OnMenuItemIsVisibleChangedEventHandler;
            this.mMenuItem.IsEnabledChanged += OnMenuItemIsEnabledChangedEventHandler;
        }
        #endregion

        #region EventHandlers
        private void OnMenuItemIsVisibleChangedEventHandler(Object sender, EventArgs e)
        {
            OnPropertyChanged("IsVisible");
        }

        private void OnMenuItemIsCheckedChangedEventHandler(Object sender, EventArgs e)
        {
            OnPropertyChanged("IsChecked");
        }

        private void OnMenuItemIsEnabledChangedEventHandler(Object sender, EventArgs e)
        {
            OnPropertyChanged("IsEnabled");
        }
        #endregion

        #region IDisposable
        protected override void OnDispose()
        {
            base.OnDispose();

            // Removes the three handlers the constructor attached, so the model item no longer
            // references this wrapper.
            this.mMenuItem.IsCheckedChanged -= OnMenuItemIsCheckedChangedEventHandler;
            this.mMenuItem.IsVisibleChanged -= OnMenuItemIsVisibleChangedEventHandler;
            this.mMenuItem.IsEnabledChanged -= OnMenuItemIsEnabledChangedEventHandler;
        }
        #endregion
    }
}
