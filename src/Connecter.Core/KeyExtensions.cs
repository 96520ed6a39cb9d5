/*
 * Adds WPF Key helpers that accept either the left or the right variant of Ctrl and Shift. Other
 * modifier keys, such as Alt, are not matched.
 */
using System.Windows.Input;

namespace Connecter
{
    public static class KeyExtensions
    {
        public static bool IsCtrl(this Key key)
        {
            return key == Key.LeftCtrl || key == Key.RightCtrl;
        }

        public static bool IsShift(this Key key)
        {
            return key == Key.LeftShift || key == Key.RightShift;
        }

        public static bool IsControlOrShift(this Key key)
        {
            return IsCtrl(key) || IsShift(key);
        }
    }
}
