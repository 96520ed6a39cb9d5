/*
 * Toggles between checked and unchecked only: true becomes false, while false or null becomes
 * true, so toggling never produces the indeterminate state.
 */
using System.Windows.Controls;

namespace Connecter.Controls
{
    internal class ThreeStateCheckBox : CheckBox
    {
        protected override void OnToggle()
        {
            var currentValue = IsChecked;
            if (currentValue.HasValue && currentValue.Value)
            {
                IsChecked = false;
                return;
            }

            IsChecked = true;
        }
    }
}
