/*
 * Drop-down that closes its open adorner on a click outside itself and marks the click handled, so
 * the element under the pointer never receives it.
 */
using System.Windows;
using System.Windows.Input;

namespace Connecter.Controls
{
    public class ItemFiltersDropDown : DropDownBase
    {
        protected override void OnPreviewMouseDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            if (IsAdornerVisible && !IsMouseOverEx)
            {
                IsAdornerVisible = false;
                e.Handled = true;
            }
        }
    }
}
