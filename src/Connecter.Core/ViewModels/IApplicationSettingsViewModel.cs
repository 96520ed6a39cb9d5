/*
 * Lets callers switch the settings view to its file types tab or its general tab.
 */
namespace Connecter.ViewModels
{
    public interface IApplicationSettingsViewModel
    {
        void SwitchToFileTypesTab();

        void SwitchToGeneralTab();
    }
}
