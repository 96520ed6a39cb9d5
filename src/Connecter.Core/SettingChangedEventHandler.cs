/*
 * Delegate type of the SettingChanged events on the settings manager and settings provider
 * interfaces.
 */
namespace Connecter
{
    public delegate void SettingChangedEventHandler(object sender, SettingChangedEventArgs e);
}
