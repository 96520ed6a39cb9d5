/*
 * Casts the untyped Settings of dialog options or results to T; if the type does not match, the
 * cast throws InvalidCastException.
 */
namespace Connecter.Services
{
    public static class SettingsDialogPresenterServiceExtensions
    {
        public static T GetSettings<T>(this SettingsDialogOptions options)
        {
            return (T)options.Settings;
        }

        public static T GetSettings<T>(this SettingsDialogResult result)
        {
            return (T)result.Settings;
        }
    }
}
