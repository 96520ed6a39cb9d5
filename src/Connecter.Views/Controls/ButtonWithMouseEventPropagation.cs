using System.Windows.Controls;
using System.Windows.Input;

namespace Connecter.Controls
{
    /// <summary>
    /// Represents a control that can be clicked or pressed by the user. You need to override <see cref="OnMouseLeftButtonUp"/> to propage mouse events
    /// </summary>
    public class ButtonWithMouseEventPropagation : Button
    {
        /// <inheritdoc />
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // do not remove this line otherwise OnMouseLeftButtonDown/Up would not be called anymore
            base.OnMouseLeftButtonUp(e);

            // Button marks the up event handled, and clearing the flag lets it bubble on to parent
            // MouseLeftButtonUp handlers.
            e.Handled = false;
        }
    }
}
