/*
 * Defines the single Normal mode, which is SettingsWindowState's default.
 */
namespace Connecter.Views
{
    public enum SettingsWindowMode
    {
        Normal
    }
}
