using System.Windows.Input;

namespace Connecter.Views.Lightbox
{
    /// <summary>
    /// Keyboard browsing of the lightbox window, with the keys the lightbox view uses: left/right
    /// move between the previews of the item, up/down between the items, space/backspace between
    /// the items of the same type.
    /// </summary>
    internal class LightboxNavigationBehavior : ILightboxNavigationBehavior
    {
        private readonly LightboxWindow mWindow;

        public LightboxNavigationBehavior(LightboxWindow window)
        {
            mWindow = window;
        }

        public bool Navigate(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Right:
                    mWindow.SwithToNextPreview();
                    return true;
                case Key.Left:
                    mWindow.SwithToPreviousPreview();
                    return true;
                case Key.Down:
                    mWindow.SwithToNextItem();
                    return true;
                case Key.Up:
                    mWindow.SwitchToPreviousItem();
                    return true;
                case Key.Space:
                    mWindow.SwithToNextItemFromTheSameType();
                    return true;
                case Key.Back:
                    mWindow.SwithToPreviousItemFromTheSameType();
                    return true;
                default:
                    return false;
            }
        }
    }
}
