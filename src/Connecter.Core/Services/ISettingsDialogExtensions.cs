/*
 * Overloads for the settings dialog that pack title, icon key and settings object into
 * SettingsDialogOptions and return the dialog's asynchronous result.
 */
using System.Threading.Tasks;

namespace Connecter.Services
{
    public static class ISettingsDialogExtensions
    {
        /// <summary>
        /// Supplies the fixed icon key "SettingsIconGeometry", so callers that give no icon get
        /// that one.
        /// </summary>
        public static Task<SettingsDialogResult> ShowAsync(this ISettingsDialog diaog, string title, object settings)
        {
            return diaog.ShowAsync(title, "SettingsIconGeometry", settings);
        }

        public static Task<SettingsDialogResult> ShowAsync(this ISettingsDialog diaog, string title, IconID iconID, object settings)
        {
            return diaog.ShowDialogAsync(new SettingsDialogOptions(title, iconID, settings));
        }
    }
}
