namespace Connecter.Components.PersonalWorkspaceBackup
{
    /// <summary>
    /// Service for showing the "Personal Workspace Backup Settings" service window.
    /// </summary>
    public interface IPersonalWorkspaceBackupSettingsPresenterService
    {
        /// <summary>
        /// Show the "Personal Workspace Backup Settings" dialog window.
        /// </summary>
        void Show();
    }
}
