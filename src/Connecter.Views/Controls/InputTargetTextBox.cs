/*
 * Plain TextBox marked with IKeyboardInputTarget, adding no behavior.
 */
using System.Windows.Controls;

namespace Connecter.Controls
{
    public class InputTargetTextBox : TextBox, IKeyboardInputTarget
    {
    }
}
