namespace Connecter.Model.Teamwork
{
  using System;
  using System.ComponentModel.Composition;
  using Connecter.Teamwork;

  /// <summary>
  /// The one IPermissionsManager export (all parts share one container). When composed it takes
  /// the manager of the active workspace, as ActiveWorkspaceServiceProvider does: the
  /// teamwork PermissionsManager when a team workspace is set on ITeamworkModuleState, the personal one
  /// (everything permitted) otherwise; the other is never created. A workspace stays active for
  /// the whole process (activating another restarts it).
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(IPermissionsManager))]
  class ActiveWorkspacePermissionsManager : IPermissionsManager
  {
    readonly IPermissionsManager mManager;

    [ImportingConstructor]
    public ActiveWorkspacePermissionsManager(ITeamworkModuleState teamworkModuleState,
      Lazy<PermissionsManager> teamworkManager, [Import("PersonalPermissionsManager")] Lazy<IPermissionsManager> personalManager)
    {
      mManager = teamworkModuleState.ActiveWorkspace != null ? teamworkManager.Value : personalManager.Value;
    }

    public bool HasFullPermissions => mManager.HasFullPermissions;

    public event EventHandler PermissionsChanged
    {
      add { mManager.PermissionsChanged += value; }
      remove { mManager.PermissionsChanged -= value; }
    }

    public bool HasPermissionsFor(string permissions) => mManager.HasPermissionsFor(permissions);

    public void VerifyPermissions(string permissions) => mManager.VerifyPermissions(permissions);
  }
}
