namespace Connecter.Services
{
    /// <summary>
    /// Edits the settings object given in the options; changes are written back only on OK.
    /// </summary>
    public interface ISettingsDialog : IDispatcherObject<ISettingsDialog>, IDialog<SettingsDialogResult, SettingsDialogOptions>
    {
    }
}
