/*
 * Code-behind for the tags header. Its click handlers stop controls from settling in certain
 * states: a toggle button does not stay indeterminate, and a check box does not stay unchecked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Connecter.Views
{
    public partial class TagsHeaderView : UserControl
    {
        public TagsHeaderView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs after the click has changed IsChecked; a null value is replaced by false.
        /// SetCurrentValue keeps any binding on IsChecked in place.
        /// </summary>
        private void ToggleButtonClick(object sender, RoutedEventArgs e)
        {
            var toggleButton = sender as ToggleButton;
            if (toggleButton != null)
            {
                // remain checked if clicked on the single checked state
                if (!toggleButton.IsChecked.HasValue)
                {
                    toggleButton.SetCurrentValue(ToggleButton.IsCheckedProperty, false);
                }
            }
        }

        /// <summary>
        /// A check box that the click left at false is set back to true, so a two-state box clicked
        /// while checked stays checked. A null value is left alone.
        /// </summary>
        private void CheckBoxClick(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            if (cb != null)
            {
                // remain checked if clicked on the indeterminate state
                if (!(cb.IsChecked ?? false) && cb.IsChecked.HasValue)
                {
                    cb.SetCurrentValue(ToggleButton.IsCheckedProperty, true);
                }
            }
        }
    }
}
