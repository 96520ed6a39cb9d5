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
  /// The one IWorkspaceServiceProvider export (all parts share one container). On first use it
  /// takes the provider of the active workspace: the teamwork one when the serverless or hosted
  /// workspace manager has set a team workspace on ITeamworkModuleState, the personal one
  /// otherwise. A workspace stays active for the whole process (activating another restarts it).
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(IWorkspaceServiceProvider))]
  public class ActiveWorkspaceServiceProvider : IWorkspaceServiceProvider
  {
    private readonly Lazy<IWorkspaceServiceProvider> mProvider;

    [ImportingConstructor]
    public ActiveWorkspaceServiceProvider(ITeamworkModuleState teamworkModuleState,
      Lazy<TeamworkWorkspaceServiceProvider> teamworkProvider, Lazy<PersonalWorkspaceServiceProvider> personalProvider)
    {
      this.mProvider = new Lazy<IWorkspaceServiceProvider>(() => teamworkModuleState.ActiveWorkspace != null
        ? (IWorkspaceServiceProvider)teamworkProvider.Value
        : personalProvider.Value);
    }

    public TResult StartWorkspaceQuery<TResult>(Func<IWorkspaceQueryContext, TResult> action) => this.mProvider.Value.StartWorkspaceQuery(action);

    public void StartWorkspaceQuery(Action<IWorkspaceQueryContext> action) => this.mProvider.Value.StartWorkspaceQuery(action);

    public TResult StartWorkspaceCommand<TResult>(Func<IWorkspaceCommandContext, TResult> action) => this.mProvider.Value.StartWorkspaceCommand(action);

    public void StartWorkspaceCommand(Action<IWorkspaceCommandContext> action) => this.mProvider.Value.StartWorkspaceCommand(action);

    public Task StartWorkspaceQueryAsync(Action<IWorkspaceQueryContext> action) => this.mProvider.Value.StartWorkspaceQueryAsync(action);

    public Task StartWorkspaceQueryAsync(Action<IWorkspaceQueryContext> action, CancellationToken cancellation) => this.mProvider.Value.StartWorkspaceQueryAsync(action, cancellation);

    public Task<TResult> StartWorkspaceQueryAsync<TResult>(Func<IWorkspaceQueryContext, TResult> action) => this.mProvider.Value.StartWorkspaceQueryAsync(action);

    public Task<TResult> StartWorkspaceQueryAsync<TResult>(Func<IWorkspaceQueryContext, TResult> action, CancellationToken cancellation) => this.mProvider.Value.StartWorkspaceQueryAsync(action, cancellation);

    public Task StartWorkspaceCommandAsync(Action<IWorkspaceCommandContext> action) => this.mProvider.Value.StartWorkspaceCommandAsync(action);

    public Task StartWorkspaceCommandAsync(WorkspaceCommandOptions options, Action<IWorkspaceCommandContext> action) => this.mProvider.Value.StartWorkspaceCommandAsync(options, action);

    public Task<TResult> StartWorkspaceCommandAsync<TResult>(Func<IWorkspaceCommandContext, TResult> action) => this.mProvider.Value.StartWorkspaceCommandAsync(action);

    public Task<TResult> StartWorkspaceCommandAsync<TResult>(WorkspaceCommandOptions options, Func<IWorkspaceCommandContext, TResult> action) => this.mProvider.Value.StartWorkspaceCommandAsync(options, action);

    public void Dispose()
    {
      // Nothing was taken, so nothing is created just to be disposed.
      if (this.mProvider.IsValueCreated)
      {
        this.mProvider.Value.Dispose();
      }
    }
  }
}
