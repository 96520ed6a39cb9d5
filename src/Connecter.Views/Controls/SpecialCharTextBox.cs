/*
 * Drops typed text that StringUtil.IsSpecialChar rejects and passes accepted or empty input on to
 * the normal TextBox handling.
 */
namespace Connecter.Controls
{
    using System.Windows.Controls;
    using System.Windows.Input;
    using Connecter;

    /// <summary>
    /// Represents a custom <see cref="TextBox"/> that filters the typed characters.
    /// </summary>
    public class SpecialCharTextBox : TextBox
    {
        #region Overrides
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            // Null or empty compositions skip the filter and reach the base handler.
            if (!StringUtil.IsNullOrEmpty(e.Text))
            {
                var isSpecialChar = StringUtil.IsSpecialChar(e.Text);
                if (!isSpecialChar)
                {
                    // Marking the input handled without calling base keeps the rejected text out
                    // of the box.
                    e.Handled = true;
                    return;
                }
            }

            base.OnTextInput(e);
        }
        #endregion Overrides
    }

}
