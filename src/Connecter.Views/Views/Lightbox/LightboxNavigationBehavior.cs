using System.Windows.Input;

namespace Connecter.Views.Lightbox
{
    /// <summary>
    /// Keyboard browsing of the lightbox window, with the keys the lightbox view uses: left/right
    /// move between the previews of the item, up/down between the items, space/backspace between
    /// the items of the same type, Delete deletes the shown preview (before the window's view model
    /// reads it as the item's shortcut that sends the asset's file to the recycle bin).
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
                case Key.Delete:
                    if (mWindow.DeletePreviewCommand == null || !mWindow.DeletePreviewCommand.CanExecute(null))
                    {
                        return false;
                    }
                    // Only the first press deletes; the auto-repeats are taken too, so holding
                    // Delete deletes one preview.
                    if (!e.IsRepeat)
                    {
                        mWindow.DeletePreviewCommand.Execute(null);
                    }
                    return true;
                default:
                    return false;
            }
        }
    }
}
