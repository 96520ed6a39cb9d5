using System;
using System.Windows;
using System.Windows.Input;
using Connecter.Controls;
using Connecter.Model.BusinessObjects;

namespace Connecter.Views
{
    /// <summary>
    /// Lets the user pick one <see cref="ItemRating"/> (None clears the rating); OK or a double
    /// click returns true from ShowDialog, Cancel returns false.
    /// </summary>
    public partial class ItemsRatingSelectorDialog : WindowBase
    {
        public ItemsRatingSelectorDialog()
        {
            InitializeComponent();
            RatingsListBox.ItemsSource = Enum.GetValues(typeof(ItemRating));
        }

        /// <summary>
        /// The rating chosen in the list, or null when none is selected.
        /// </summary>
        public ItemRating? SelectedRating
        {
            get { return RatingsListBox.SelectedItem as ItemRating?; }
        }

        protected override void OnLoaded(RoutedEventArgs e)
        {
            base.OnLoaded(e);
            RatingsListBox.Focus();
        }

        private void OnHeaderMouseMoveEventHandler(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void OnRatingsListBoxDoubleClickEventHandler(object sender, MouseButtonEventArgs e)
        {
            if (SelectedRating.HasValue)
            {
                DialogResult = true;
            }
        }

        private void OnOkButtonClickedEventHandler(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void OnCancelButtonClickedEventHandler(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
