using System.ComponentModel.Composition;
using System.Windows;
using Connecter.Views;

namespace Connecter.Components.PersonalWorkspaceBackup
{
    /// <summary>
    /// Shows the workspace backup settings as a dialog owned by the main window.
    /// </summary>
    [Export(typeof(IPersonalWorkspaceBackupSettingsPresenterService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class PersonalWorkspaceBackupSettingsPresenterService : IPersonalWorkspaceBackupSettingsPresenterService
    {
        public void Show()
        {
            var window = new PersonalWorkspaceBackupSettingsWindow();
            var owner = Application.Current.MainWindow;
            if (owner != null && owner != window)
                window.Owner = owner;

            window.ShowDialog();
        }
    }
}
