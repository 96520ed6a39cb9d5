/*
 * Runs when the app shuts down: a new instance per import hands off to the backup manager's next
 * scheduled backup and returns its task so shutdown can await it.
 */
using Connecter.Components.PersonalWorkspaceBackup;
using Connecter.Extensibility;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Connecter.Personal.Components.WorkspaceBackup
{
  /// <summary>
  /// Makes a workspace backup on app shutdown if it is scheduled.
  /// </summary>
  [Export(typeof(IShutdownAction))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  class BackupWorkspaceShutdownAction : IShutdownAction
  {
    private readonly IPersonalWorkspaceBackupManager mBackupManager;

    [ImportingConstructor]
    public BackupWorkspaceShutdownAction(IPersonalWorkspaceBackupManager backupManager)
    {
      mBackupManager = backupManager;
    }

    public Task ExecuteAsync()
    {
      return mBackupManager.PerformNextScheduledBackupAsync();
    }

    /// <summary>
    /// double.MaxValue is the highest possible priority value; where that places this action
    /// depends on how the shutdown host sorts OrderingPriority.
    /// </summary>
    public double OrderingPriority => double.MaxValue;
  }
}
