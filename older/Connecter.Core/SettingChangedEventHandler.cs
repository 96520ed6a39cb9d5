/*
 * Delegate for the SettingChanged events on ISettingsProvider and ISettingsManager.
 */
namespace Connecter
{
    public delegate void SettingChangedEventHandler(object sender, SettingChangedEventArgs e);
}
