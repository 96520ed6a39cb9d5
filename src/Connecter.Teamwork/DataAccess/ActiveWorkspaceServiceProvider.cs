namespace Connecter.Teamwork.DataAccess
{
  using System;
  using System.ComponentModel.Composition;
  using System.Threading;
  using System.Threading.Tasks;
  using Connecter.DataAccess;
  using Connecter.Model;
  using Connecter.Personal.DataAccess;

  /// <summary>
  /// The one IWorkspaceServiceProvider export (all parts share one container). When composed it
  /// takes the provider of the active workspace, as PersonalWorkspaceServiceProvider binds to the personal workspace
  /// then: the teamwork one when the serverless or hosted workspace manager has set a team
  /// workspace on ITeamworkModuleState, the personal one otherwise; the other is never created.
  /// Its importers are first composed after the startup workspace is activated, and a workspace
  /// stays active for the whole process (activating another restarts it).
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(IWorkspaceServiceProvider))]
  public class ActiveWorkspaceServiceProvider : IWorkspaceServiceProvider
  {
    private readonly IWorkspaceServiceProvider mProvider;

    [ImportingConstructor]
    public ActiveWorkspaceServiceProvider(ITeamworkModuleState teamworkModuleState,
      Lazy<TeamworkWorkspaceServiceProvider> teamworkProvider, Lazy<PersonalWorkspaceServiceProvider> personalProvider)
    {
      this.mProvider = teamworkModuleState.ActiveWorkspace != null
        ? teamworkProvider.Value
        : personalProvider.Value;
    }

    public TResult StartWorkspaceQuery<TResult>(Func<IWorkspaceQueryContext, TResult> action) => this.mProvider.StartWorkspaceQuery(action);

    public void StartWorkspaceQuery(Action<IWorkspaceQueryContext> action) => this.mProvider.StartWorkspaceQuery(action);

    public TResult StartWorkspaceCommand<TResult>(Func<IWorkspaceCommandContext, TResult> action) => this.mProvider.StartWorkspaceCommand(action);

    public void StartWorkspaceCommand(Action<IWorkspaceCommandContext> action) => this.mProvider.StartWorkspaceCommand(action);

    public Task StartWorkspaceQueryAsync(Action<IWorkspaceQueryContext> action) => this.mProvider.StartWorkspaceQueryAsync(action);

    public Task StartWorkspaceQueryAsync(Action<IWorkspaceQueryContext> action, CancellationToken cancellation) => this.mProvider.StartWorkspaceQueryAsync(action, cancellation);

    public Task<TResult> StartWorkspaceQueryAsync<TResult>(Func<IWorkspaceQueryContext, TResult> action) => this.mProvider.StartWorkspaceQueryAsync(action);

    public Task<TResult> StartWorkspaceQueryAsync<TResult>(Func<IWorkspaceQueryContext, TResult> action, CancellationToken cancellation) => this.mProvider.StartWorkspaceQueryAsync(action, cancellation);

    public Task StartWorkspaceCommandAsync(Action<IWorkspaceCommandContext> action) => this.mProvider.StartWorkspaceCommandAsync(action);

    public Task StartWorkspaceCommandAsync(WorkspaceCommandOptions options, Action<IWorkspaceCommandContext> action) => this.mProvider.StartWorkspaceCommandAsync(options, action);

    public Task<TResult> StartWorkspaceCommandAsync<TResult>(Func<IWorkspaceCommandContext, TResult> action) => this.mProvider.StartWorkspaceCommandAsync(action);

    public Task<TResult> StartWorkspaceCommandAsync<TResult>(WorkspaceCommandOptions options, Func<IWorkspaceCommandContext, TResult> action) => this.mProvider.StartWorkspaceCommandAsync(options, action);

    public void Dispose()
    {
      // The container disposes the provider part too; a second Dispose of either is harmless.
      this.mProvider.Dispose();
    }
  }
}
