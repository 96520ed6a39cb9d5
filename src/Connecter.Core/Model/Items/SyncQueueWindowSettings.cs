/*
 * Window settings that start at 1060 wide by 450 high instead of the base class's NaN.
 */
namespace Connecter.Model.Items
{
    public class SyncQueueWindowSettings : WindowSettingsBase
    {
        public SyncQueueWindowSettings()
        {
            mWindowWidth = 1060;
            mWindowHeight = 450;
        }
    }
}
