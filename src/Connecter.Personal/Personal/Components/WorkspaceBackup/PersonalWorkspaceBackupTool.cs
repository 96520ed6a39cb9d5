/*
 * Adds a "Workspace backup" entry to the tool plugins; running it only asks the injected presenter
 * service to show the backup settings dialog.
 */
using Connecter.Components.PersonalWorkspaceBackup;
using Connecter.Extensibility;
using System.ComponentModel.Composition;

namespace Connecter.Personal.Components.WorkspaceBackup
{
  [Export(typeof(IToolPlugin))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  class PersonalWorkspaceBackupTool : ToolPluginBase
  {
    private readonly IPersonalWorkspaceBackupSettingsPresenterService mSettingsDialogPresenter;

    /// <summary>
    /// Passes the display name, Enabled availability, Group3 and 0x32 to ToolPluginBase, which
    /// decides how these values are used.
    /// </summary>
    [ImportingConstructor]
    public PersonalWorkspaceBackupTool(IPersonalWorkspaceBackupSettingsPresenterService settingsDialogPresenter) : base("Workspace backup", PluginAvailability.Enabled, ToolPluginGroups.Group3, 0x32)
    {
      mSettingsDialogPresenter = settingsDialogPresenter;
    }

    public override void Run()
    {
      mSettingsDialogPresenter.Show();
    }
  }
}
