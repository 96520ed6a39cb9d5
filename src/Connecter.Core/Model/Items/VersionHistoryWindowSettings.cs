/*
 * Window settings with no own defaults, so width and height start as NaN.
 */
namespace Connecter.Model.Items
{
    public class VersionHistoryWindowSettings : WindowSettingsBase
    {
        public VersionHistoryWindowSettings()
        {

        }
    }
}
