using System.Windows;
using System.Windows.Input;

namespace Connecter.Controls
{
    /// <summary>
    /// Text box that selects all of its text when it gains keyboard focus, whether by keyboard or
    /// by a mouse click.
    /// </summary>
    public class SelectTextOnFocusTextBox : System.Windows.Controls.TextBox
    {
        #region implicit instance construction

        public SelectTextOnFocusTextBox()
        {
            Loaded += OnLoadedEventHandler;
        }

        #endregion

        #region base class override

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);

            // A mouse click defers select-all to mouse up, because selecting here would be undone
            // by the caret placement that follows the press.
            if (!mSelectAllTextOnMouseUp && Text.IsNotNullOrEmpty())
            {
                SelectAll();
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // only select all text on mouse up when we're not already focused
            mSelectAllTextOnMouseUp = !HasEffectiveKeyboardFocus;

            // continue with base handling
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            // Only the click that gave focus selects all; later clicks inside a focused box place
            // the caret as usual.
            if (mSelectAllTextOnMouseUp && Text.IsNotNullOrEmpty())
            {
                SelectAll();
                // Marked handled so later handling of this mouse up does not reset the selection.
                e.Handled = true;
            }

            mSelectAllTextOnMouseUp = false;
        }

        #endregion

        #region event handler

        ///<summary>Handle the Loaded event to focus the text box when required.</summary>
        private void OnLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            // Runs once; a reload of the same instance does not re-focus.
            Loaded -= OnLoadedEventHandler;

            // Set the focus when the textbox already had input focus when the control is loaded
            if (HasEffectiveKeyboardFocus)
                Focus();
        }

        #endregion

        #region private members

        private bool    mSelectAllTextOnMouseUp;

        #endregion
    }
}
