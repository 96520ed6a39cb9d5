/*
 * Runs workspace reads and writes on a pair of task schedulers: queries go to the readers
 * scheduler and commands go to the writers scheduler. Each operation gets a fresh context built
 * over a PostgreSQL or SQLite data-access factory, chosen from the workspace type. Every public
 * Start method that does not reuse a running context hands off to one of four core routines. Each
 * routine creates the context, records it in a per-thread map while the task runs, calls the
 * caller's delegate, optionally saves changes, and then disposes the context. Synchronous calls
 * made from a thread already inside an operation reuse that thread's context, and a command
 * requested from inside a query is rejected. A PostgreSQL error anywhere in an exception's inner
 * chain is rethrown as a WorkspaceOperationException with a mapped error kind.
 */
namespace Connecter.Teamwork.DataAccess
{
  using System;
  using System.Collections.Concurrent;
  using System.ComponentModel;
  using System.ComponentModel.Composition;
  using System.Threading;
  using System.Threading.Tasks;
  using Connecter.DataAccess;
  using Connecter.Model;
  using Connecter.Services;
  using Connecter.Teamwork;
  using Connecter.Threading;
  using sybelio.Diagnostics;
  using sybelio.Linq;
  using Npgsql;

  /// <summary>
  /// One shared instance per composition container, so every importer goes through the same
  /// schedulers and active-thread maps. Exclusive writes only hold within this one instance.
  /// </summary>
  // Exported as its own type, not as IWorkspaceServiceProvider: all parts share one container,
  // where a second export of that contract makes MEF drop every importer. ActiveWorkspaceServiceProvider
  // is the one export and takes this part when a team workspace is active; the teamwork tools
  // construct this class with the workspace they work on.
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(TeamworkWorkspaceServiceProvider))]
  public class TeamworkWorkspaceServiceProvider : IWorkspaceServiceProvider
  {
    /// <summary>
    /// Set by Dispose, so a second Dispose call returns at once without disposing the schedulers or
    /// shared resources again.
    /// </summary>
    private bool mIsDisposed;
    private readonly ITeamworkWorkspace mTeamworkWorkspace;
    /// <summary>
    /// Only the importing constructor sets this; otherwise it stays null, and DisposeContext then
    /// throws directly instead of posting the failure to the dispatcher.
    /// </summary>
    private readonly IDispatcherService mDispatcherService;
    /// <summary>
    /// Null unless built through the importing constructor, which is why Dispose checks it before
    /// unsubscribing from PropertyChanged.
    /// </summary>
    private readonly ITeamworkModuleState mTeamworkModuleState;
    private readonly ITeamworkDataAccessFactory mDataAccessFactory;
    private readonly TeamworkWorkspaceAccessData mAccessData;
    /// <summary>
    /// Not readonly because OnTeamworkSettingsPropertyChangedEventHandler replaces it when the
    /// module state reports a new route.
    /// </summary>
    private AttributesRoute mRepositoryAttributesRoute;
    private readonly SharedResources mSharedResources;
    /// <summary>
    /// Keyed by the managed thread id of the scheduler thread running a query. An entry exists only
    /// between OnQueryStarted and OnQueryEnded, and it lets nested synchronous calls on that thread
    /// find the running context.
    /// </summary>
    private readonly ConcurrentDictionary<long, WorkspaceQueryContext> mActiveQueryThreads;
    /// <summary>
    /// Same per-thread bookkeeping as the query map, but for commands. A thread found here makes
    /// synchronous Start calls run inline against the existing command context.
    /// </summary>
    private readonly ConcurrentDictionary<long, IWorkspaceCommandContext> mActiveCommandThreads;
    /// <summary>
    /// Not readonly because the MaxConcurrentCommandsCount setter swaps in a new scheduler pair.
    /// </summary>
    private IReadersWritersTaskSchedulerPair mTaskSchedulers;
    private int mMaxConcurrentCommandsCount;

    /// <summary>
    /// Gets or sets the maximum number of concurrent commands allowed.
    /// Set to a number greater than 1 to allow multiple commands to be executed against this workspace at the same time.
    /// Set to 1 (default is 1) to prevent multiple commands to be executed against this workspace at the same time.
    /// Write access is guaranteed to be exclusive. Read access will run concurrently, using isolated snapshots of the database at the time the read was intiated.
    /// Default is 1. Minimum is 1. Maximum is number of core * 2.
    /// </summary>
    /// <remarks>Increasing this value will require more diskspace and memory</remarks>
    public int MaxConcurrentCommandsCount
    {
      get { return this.mMaxConcurrentCommandsCount; }
      set
      {
        // Values outside the accepted range, or equal to the current one, change nothing and keep
        // the existing schedulers. For example, on 4 cores only 1 to 8 are accepted, so 0 or 9 are
        // silently dropped.
        if (value < 1
            || value > Environment.ProcessorCount * 2
            || this.mMaxConcurrentCommandsCount == value)
        {
          //  ignore invalid values
          return;
        }
        this.mMaxConcurrentCommandsCount = value;
        // The old pair is disposed before the replacement is created. Operations started
        // afterwards are scheduled on the new pair.
        this.mTaskSchedulers.Dispose();
        // A count of 1 goes back to the single-writer pair. Any higher count, such as 4, builds a
        // pair allowing that many writers next to one reader slot per core.
        if (this.mMaxConcurrentCommandsCount == 1)
        {
          this.mTaskSchedulers = new MultipleReadersSingleWriterTaskSchedulerPair(Environment.ProcessorCount, useDefaultThreadPool: false);
        }
        else
        {
          this.mTaskSchedulers = new MultipleReadersAndWritersTaskSchedulerPair(Environment.ProcessorCount, this.mMaxConcurrentCommandsCount, useDefaultThreadPool: false);
        }
      }
    }

    /// <summary>
    /// The chained constructors run first: the private one, then the access-data one. So the
    /// workspace, factory and route are already set when the dispatcher and module state are stored
    /// and the route handler is attached.
    /// </summary>
    [ImportingConstructor]
    public TeamworkWorkspaceServiceProvider(IDispatcherService dispatcherService, ITeamworkModuleState teamworkModuleState)
      : this(new TeamworkWorkspaceAccessData(teamworkModuleState.ActiveUser, teamworkModuleState.ActiveWorkspace,
        teamworkModuleState.ApplicationGUID, saveEvents: true/* local user is always writer */),
        teamworkModuleState.RepositoryAttributesRoute,
        useMultipleWriters: teamworkModuleState.ActiveWorkspace.WorkspaceType == WorkspaceType.HostedTeamwork)
    {
      this.mDispatcherService = dispatcherService;
      this.mTeamworkModuleState = teamworkModuleState;
      this.mTeamworkModuleState.PropertyChanged += this.OnTeamworkSettingsPropertyChangedEventHandler;
    }

    /// <summary>
    /// Picks the data-access factory from the workspace type. The cast requires a hosted workspace
    /// to implement IHostedTeamworkWorkspace, and any other type to implement
    /// IServerlessTeamworkWorkspace; otherwise an InvalidCastException is thrown here.
    /// </summary>
    public TeamworkWorkspaceServiceProvider(TeamworkWorkspaceAccessData accessData, AttributesRoute repositoryAttributesRoute, bool useMultipleWriters = false)
      : this(useMultipleWriters)
    {
      this.mAccessData = accessData;
      this.mTeamworkWorkspace = this.mAccessData.Workspace;
      this.mRepositoryAttributesRoute = repositoryAttributesRoute;

      if (this.mTeamworkWorkspace.WorkspaceType == WorkspaceType.HostedTeamwork)
      {
        this.mDataAccessFactory = new PostgreSqlTeamworkDataAccessFactory((IHostedTeamworkWorkspace)this.mTeamworkWorkspace);
      }
      else
      {
        this.mDataAccessFactory = new SQLiteTeamworkDataAccessFactory((IServerlessTeamworkWorkspace)this.mTeamworkWorkspace);
      }
    }

    /// <summary>
    /// Every instance starts with a command count of 1 and the single-writer scheduler pair, sized
    /// to the machine's core count.
    /// </summary>
    private TeamworkWorkspaceServiceProvider(bool useMultipleWriters)
    {
      var cpuCores = Environment.ProcessorCount;
      this.mSharedResources = new SharedResources();
      this.mActiveQueryThreads = new ConcurrentDictionary<long, WorkspaceQueryContext>();
      this.mActiveCommandThreads = new ConcurrentDictionary<long, IWorkspaceCommandContext>();
      this.mMaxConcurrentCommandsCount = 1;
      this.mTaskSchedulers = new MultipleReadersSingleWriterTaskSchedulerPair(cpuCores, useDefaultThreadPool: false);
    }

    /// <summary>
    /// Runs inline when the current thread is already inside a command or query, so a nested read
    /// neither queues behind the operation that is calling it nor opens a second context.
    /// </summary>
    public TResult StartWorkspaceQuery<TResult>(Func<IWorkspaceQueryContext, TResult> action)
    {
      // If client requests a query on the commands thread, they can simply use the command context
      if (this.IsCalledOnCommandThread())
      {
        // The indexer cannot miss here: entries for this thread are only added and removed by this
        // same thread, so the key checked just above is still present.
        var existingCommandContext = this.mActiveCommandThreads[Thread.CurrentThread.ManagedThreadId];
        return action(existingCommandContext.AsQueryContext());
      }
      else if (this.IsCalledOnQueryThread())
      {
        var threadContext = this.GetCurrentQueryThreadContext();
        return action(threadContext);
      }

      // Blocking on Result means a faulted operation surfaces to the caller wrapped in an
      // AggregateException, with any WorkspaceOperationException inside it.
      return this.StartWorkspaceOperationAsyncCore(OperationType.Query, action, CancellationToken.None).Result;
    }

    /// <summary>
    /// Same dispatch as the result-returning overload: reuse an active command or query context on
    /// this thread, else queue on the readers scheduler and wait.
    /// </summary>
    public void StartWorkspaceQuery(Action<IWorkspaceQueryContext> action)
    {
      // If client requests a query on the commands thread, they can simply use the command context
      if (this.IsCalledOnCommandThread())
      {
        var existingCommandContext = this.mActiveCommandThreads[Thread.CurrentThread.ManagedThreadId];
        action(existingCommandContext.AsQueryContext());
        return;
      }
      else if (this.IsCalledOnQueryThread())
      {
        var threadContext = this.GetCurrentQueryThreadContext();
        action(threadContext);
        return;
      }

      this.StartWorkspaceOperationAsyncCore(OperationType.Query, action, CancellationToken.None).Wait();
    }

    /// <summary>
    /// A nested command on a command thread joins the running command's context. It is not
    /// scheduled separately and shares that command's disposal.
    /// </summary>
    public void StartWorkspaceCommand(Action<IWorkspaceCommandContext> action)
    {
      if (this.IsCalledOnCommandThread())
      {
        action(this.mActiveCommandThreads[Thread.CurrentThread.ManagedThreadId]);
        return;
      }
      //  Assert: if there is an active query on this thread, we are will either deadlock or get an inconsistent view.
      this.VerifyCommandNotCalledFromQuery();

      // Wait blocks the calling thread until the writers scheduler has run the command; failures
      // arrive wrapped in an AggregateException.
      this.StartWorkspaceOperationAsyncCore(OperationType.Command, action, CancellationToken.None).Wait();
    }

    public TResult StartWorkspaceCommand<TResult>(Func<IWorkspaceCommandContext, TResult> action)
    {
      if (this.IsCalledOnCommandThread())
      {
        return action(this.mActiveCommandThreads[Thread.CurrentThread.ManagedThreadId]);
      }
      //  Assert: if there is an active query on this thread, we are will either deadlock or get an inconsistent view.
      this.VerifyCommandNotCalledFromQuery();

      return this.StartWorkspaceOperationAsyncCore(OperationType.Command, action, CancellationToken.None).Result;
    }

    /// <summary>
    /// Unlike the synchronous overloads, the async ones never look at the active-thread maps.
    /// Called from inside an operation, they always queue a separate task with its own context.
    /// </summary>
    public Task StartWorkspaceQueryAsync(Action<IWorkspaceQueryContext> action)
    {
      return this.StartWorkspaceOperationAsyncCore(OperationType.Query, action, CancellationToken.None);
    }

    /// <summary>
    /// The token is only handed to the Task constructor. If it is cancelled before the task starts,
    /// the task ends as cancelled without running the action; once started, the action itself is
    /// not interrupted by it.
    /// </summary>
    public Task StartWorkspaceQueryAsync(Action<IWorkspaceQueryContext> action, CancellationToken cancellation)
    {
      return this.StartWorkspaceOperationAsyncCore(OperationType.Query, action, cancellation);
    }

    public Task<TResult> StartWorkspaceQueryAsync<TResult>(Func<IWorkspaceQueryContext, TResult> action)
    {
      return this.StartWorkspaceOperationAsyncCore(OperationType.Query, action, CancellationToken.None);
    }

    public Task<TResult> StartWorkspaceQueryAsync<TResult>(Func<IWorkspaceQueryContext, TResult> action, CancellationToken cancellation)
    {
      return this.StartWorkspaceOperationAsyncCore(OperationType.Query, action, cancellation);
    }

    public Task StartWorkspaceCommandAsync(Action<IWorkspaceCommandContext> action)
    {
      return this.StartWorkspaceOperationAsyncCore(OperationType.Command, action, CancellationToken.None);
    }

    /// <summary>
    /// With WorkspaceCommandOptions.SaveChanges set, the core routine calls SaveChanges after the
    /// action returns normally.
    /// </summary>
    public Task StartWorkspaceCommandAsync(WorkspaceCommandOptions options, Action<IWorkspaceCommandContext> action)
    {
      return this.StartWorkspaceOperationAsyncCore(OperationType.Command, options, action, CancellationToken.None);
    }

    public Task<TResult> StartWorkspaceCommandAsync<TResult>(Func<IWorkspaceCommandContext, TResult> action)
    {
      return this.StartWorkspaceOperationAsyncCore(OperationType.Command, action, CancellationToken.None);
    }

    public Task<TResult> StartWorkspaceCommandAsync<TResult>(WorkspaceCommandOptions options, Func<IWorkspaceCommandContext, TResult> action)
    {
      return this.StartWorkspaceOperationAsyncCore(OperationType.Command, options, action, CancellationToken.None);
    }

    /// <summary>
    /// The task is built unstarted so it can be started on the scheduler chosen below. The context
    /// and thread registration all happen on whichever scheduler thread runs it.
    /// </summary>
    private Task StartWorkspaceOperationAsyncCore<TContext>(OperationType opType, Action<TContext> work, CancellationToken cancellation)
      where TContext : class
    {
      var task = new Task(() =>
      {
        // Created outside the try block: if creation throws, nothing has been registered and there
        // is no context to dispose.
        var context = this.CreateContext(opType);
        var isQuery = opType == OperationType.Query;
        try
        {
          if (isQuery)
          {
            // Registration happens on the task's own thread, which is what lets nested synchronous
            // calls from inside the action find this context.
            this.OnQueryStarted(context);
          }
          else
          {
            this.OnCommandStarted(context);
          }

          // The as cast yields the context for the matching delegate type: query contexts for
          // query actions, command contexts for command actions.
          work(context as TContext);
        }
        catch (Exception ex)
        {
          // Only a PostgreSQL error found somewhere in the exception chain is converted. Any other
          // failure, including SQLite ones, is rethrown unchanged by the bare throw, keeping its
          // stack trace.
          var npgsqlException = this.TryFindPostgresException(ex);
          if (npgsqlException != null)
          {
            throw this.WrapException(npgsqlException);
          }
          throw;
        }
        finally
        {
          // The context is disposed before the thread entry is removed, so the entry stays visible
          // until disposal has run.
          this.DisposeContext(context);
          if (isQuery)
          {
            this.OnQueryEnded();
          }
          else
          {
            this.OnCommandEnded();
          }
        }
      }, cancellation);

      TaskScheduler scheduler = null;
      if (opType == OperationType.Command)
      {
        scheduler = this.mTaskSchedulers.WritersTaskScheduler;
      }
      else
      {
        scheduler = this.mTaskSchedulers.ReadersTaskScheduler;
      }

      // Commands are started on the writers scheduler and queries on the readers scheduler. This
      // is what gives exclusive writes when the command count is 1.
      task.Start(scheduler);
      return task;
    }

    private Task StartWorkspaceOperationAsyncCore<TContext>(OperationType opType, WorkspaceCommandOptions options, Action<TContext> work, CancellationToken cancellation)
      where TContext : class
    {
      var task = new Task(() =>
      {
        var context = this.CreateContext(opType);
        var isQuery = opType == OperationType.Query;
        try
        {
          if (isQuery)
          {
            this.OnQueryStarted(context);
          }
          else
          {
            this.OnCommandStarted(context);
          }

          work(context as TContext);
          // Saving happens only after the action has returned. If the action throws, the catch
          // runs instead and nothing is saved by this routine.
          if (!isQuery && options.HasFlag(WorkspaceCommandOptions.SaveChanges))
          {
            (context as IWorkspaceCommandContext)?.SaveChanges();
          }
        }
        catch (Exception ex)
        {
          var npgsqlException = this.TryFindPostgresException(ex);
          if (npgsqlException != null)
          {
            throw this.WrapException(npgsqlException);
          }
          throw;
        }
        finally
        {
          this.DisposeContext(context);
          if (isQuery)
          {
            this.OnQueryEnded();
          }
          else
          {
            this.OnCommandEnded();
          }
        }
      }, cancellation);

      TaskScheduler scheduler = null;
      if (opType == OperationType.Command)
      {
        scheduler = this.mTaskSchedulers.WritersTaskScheduler;
      }
      else
      {
        scheduler = this.mTaskSchedulers.ReadersTaskScheduler;
      }

      task.Start(scheduler);
      return task;
    }

    /// <summary>
    /// Result-returning variant of the routine without options; the finally block still runs after
    /// the returned value is computed.
    /// </summary>
    private Task<TResult> StartWorkspaceOperationAsyncCore<TResult, TContext>(OperationType opType, Func<TContext, TResult> work, CancellationToken cancellation)
      where TContext : class
    {
      var task = new Task<TResult>(() =>
      {
        var context = this.CreateContext(opType);
        var isQuery = opType == OperationType.Query;
        try
        {
          if (isQuery)
          {
            this.OnQueryStarted(context);
          }
          else
          {
            this.OnCommandStarted(context);
          }

          return work(context as TContext);
        }
        catch (Exception ex)
        {
          var npgsqlException = this.TryFindPostgresException(ex);
          if (npgsqlException != null)
          {
            throw this.WrapException(npgsqlException);
          }
          throw;
        }
        finally
        {
          this.DisposeContext(context);
          if (isQuery)
          {
            this.OnQueryEnded();
          }
          else
          {
            this.OnCommandEnded();
          }
        }
      }, cancellation);

      TaskScheduler scheduler = null;
      if (opType == OperationType.Command)
      {
        scheduler = this.mTaskSchedulers.WritersTaskScheduler;
      }
      else
      {
        scheduler = this.mTaskSchedulers.ReadersTaskScheduler;
      }

      task.Start(scheduler);
      return task;
    }

    private Task<TResult> StartWorkspaceOperationAsyncCore<TResult, TContext>(OperationType opType, WorkspaceCommandOptions options, Func<TContext, TResult> work, CancellationToken cancellation)
      where TContext : class
    {
      var task = new Task<TResult>(() =>
      {
        var context = this.CreateContext(opType);
        var isQuery = opType == OperationType.Query;
        try
        {
          if (isQuery)
          {
            this.OnQueryStarted(context);
          }
          else
          {
            this.OnCommandStarted(context);
          }

          // The result is captured before saving. If SaveChanges throws, the result is discarded
          // and the task faults with that error, converted if it came from PostgreSQL.
          var result = work(context as TContext);
          if (!isQuery && options.HasFlag(WorkspaceCommandOptions.SaveChanges))
          {
            (context as IWorkspaceCommandContext)?.SaveChanges();
          }
          return result;
        }
        catch (Exception ex)
        {
          var npgsqlException = this.TryFindPostgresException(ex);
          if (npgsqlException != null)
          {
            throw this.WrapException(npgsqlException);
          }
          throw;
        }
        finally
        {
          this.DisposeContext(context);
          if (isQuery)
          {
            this.OnQueryEnded();
          }
          else
          {
            this.OnCommandEnded();
          }
        }
      }, cancellation);

      TaskScheduler scheduler = null;
      if (opType == OperationType.Command)
      {
        scheduler = this.mTaskSchedulers.WritersTaskScheduler;
      }
      else
      {
        scheduler = this.mTaskSchedulers.ReadersTaskScheduler;
      }

      task.Start(scheduler);
      return task;
    }

    /// <summary>
    /// The route is read into a local once, so the context gets the route current at creation;
    /// later changes reach only contexts created afterwards.
    /// </summary>
    private WorkspaceOperationContextBase CreateContext(OperationType type)
    {
      var repositoryAttributesRoute = this.mRepositoryAttributesRoute;

      if (type == OperationType.Query)
      {
        return new WorkspaceQueryContext(this.mDataAccessFactory, this.mAccessData, this.mSharedResources, repositoryAttributesRoute);
      }

      // Queries share one context type, while commands get a hosted or serverless context matching
      // the data-access factory chosen in the constructor.
      if (this.mTeamworkWorkspace.WorkspaceType == WorkspaceType.HostedTeamwork)
      {
        return new Connecter.Teamwork.DataAccess.HostedWorkspace.HostedWorkspaceCommandContext(this.mDataAccessFactory, this.mAccessData, this.mSharedResources, repositoryAttributesRoute);
      }

      return new Connecter.Teamwork.DataAccess.ServerlessWorkspace.ServerlessWorkspaceCommandContext(this.mDataAccessFactory, this.mAccessData, this.mSharedResources, repositoryAttributesRoute);
    }

    private void DisposeContext(WorkspaceOperationContextBase context)
    {
      try
      {
        context.Dispose();
      }
      catch (Exception e)
      {
        // Without a dispatcher, the wrapped exception is thrown on the task thread and faults the
        // operation's task.
        if (this.mDispatcherService == null)
        {
          throw new Exception("Error while disposing of context and releasing lock of shared workspace!", e);
        }

        // With a dispatcher, the failure is posted to be thrown later on the dispatcher as an
        // UnrecoverableException, so the operation's own task is not faulted by the disposal
        // error.
        this.mDispatcherService.BeginInvoke(() => throw new UnrecoverableException("Error while disposing of context and releasing lock of shared workspace!", e));
      }
    }

    /// <summary>
    /// Rejects a synchronous command on a thread that is running a query, since the query map holds
    /// an entry only while a query is in progress there.
    /// </summary>
    private void VerifyCommandNotCalledFromQuery()
    {
      if (IsCalledOnQueryThread())
      {
        throw new InvalidOperationException("Calling a command on a query thread is not allowed");
      }
    }

    /// <summary>
    /// True only between OnCommandStarted and OnCommandEnded on this same thread.
    /// </summary>
    private bool IsCalledOnCommandThread()
    {
      return this.mActiveCommandThreads.ContainsKey(Thread.CurrentThread.ManagedThreadId);
    }

    private bool IsCalledOnQueryThread()
    {
      return this.mActiveQueryThreads.ContainsKey(Thread.CurrentThread.ManagedThreadId);
    }

    private WorkspaceQueryContext GetCurrentQueryThreadContext()
    {
      var threadId = Thread.CurrentThread.ManagedThreadId;
      return this.mActiveQueryThreads[threadId];
    }

    /// <summary>
    /// Keeps the PostgreSQL exception as the inner exception and copies its message, adding the
    /// error kind mapped from its SQLSTATE.
    /// </summary>
    private WorkspaceOperationException WrapException(PostgresException ex)
    {
      return new WorkspaceOperationException(ex.Message, ex, this.GetOperationErrorFromSqlState(ex.SqlState));
    }

    /// <summary>
    /// For example, "23505" maps to UniqueViolation. Any other state, including a null one, falls
    /// through to Other.
    /// </summary>
    private WorkspaceOperationError GetOperationErrorFromSqlState(string sqlState)
    {
      //https://www.postgresql.org/docs/9.2/static/errcodes-appendix.html
      switch (sqlState)
      {
        //  unique constraint
        case "23505":
          return WorkspaceOperationError.UniqueViolation;
        // FK constraint
        case "23503":
          return WorkspaceOperationError.ForeignKeyViolation;
        //  NULL value constraint
        case "23502":
          return WorkspaceOperationError.NotNullViolation;
        //  Insufficient privileges
        case "42501":
          return WorkspaceOperationError.InsufficientPrivilege;
        default:
          return WorkspaceOperationError.Other;
      }
    }

    /// <summary>
    /// Follows InnerException links from the outer exception inward and returns the first
    /// PostgresException found. For an AggregateException, only its first inner exception lies on
    /// that path.
    /// </summary>
    private PostgresException TryFindPostgresException(Exception ex)
    {
      var currentException = ex;
      while (currentException != null)
      {
        var npgsqlException = currentException as PostgresException;
        if (npgsqlException != null)
        {
          return npgsqlException;
        }
        currentException = currentException.InnerException;
      }

      return null;
    }

    /// <summary>
    /// The cast holds because CreateContext builds query contexts for queries. TryAdd leaves any
    /// existing entry for this thread in place.
    /// </summary>
    private void OnQueryStarted(WorkspaceOperationContextBase context)
    {
      this.mActiveQueryThreads.TryAdd(Thread.CurrentThread.ManagedThreadId, (WorkspaceQueryContext)context);
    }

    /// <summary>
    /// Removes this thread's entry whether or not it was added, so a later synchronous call on the
    /// same pooled thread is not treated as nested.
    /// </summary>
    private void OnQueryEnded()
    {
      WorkspaceQueryContext removed;
      this.mActiveQueryThreads.TryRemove(Thread.CurrentThread.ManagedThreadId, out removed);
    }

    private void OnCommandStarted(WorkspaceOperationContextBase context)
    {
      // The cast holds because both command context types created by CreateContext are passed as
      // IWorkspaceCommandContext here.
      this.mActiveCommandThreads.TryAdd(Thread.CurrentThread.ManagedThreadId, (IWorkspaceCommandContext)context);
    }

    private void OnCommandEnded()
    {
      IWorkspaceCommandContext removed;
      this.mActiveCommandThreads.TryRemove(Thread.CurrentThread.ManagedThreadId, out removed);
    }

    /// <summary>
    /// Reacts only to changes of RepositoryAttributesRoute and ignores other properties.
    /// </summary>
    private void OnTeamworkSettingsPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
    {
      var teamworkSettings = (ITeamworkModuleState)sender;

      if (e.PropertyName == ExpressionsUtils.GetPropertyName(() => teamworkSettings.RepositoryAttributesRoute))
      {
        this.mRepositoryAttributesRoute = teamworkSettings.RepositoryAttributesRoute;
      }
    }

    /// <summary>
    /// Unsubscribes first so no route updates arrive during teardown. Each disposal has its own try
    /// block, so a failure in the schedulers is logged and shared resources are still disposed.
    /// </summary>
    public void Dispose()
    {
      if (this.mIsDisposed)
      {
        return;
      }
      this.mIsDisposed = true;

      if (this.mTeamworkModuleState != null)
      {
        this.mTeamworkModuleState.PropertyChanged -= this.OnTeamworkSettingsPropertyChangedEventHandler;
      }

      try
      {
        this.mTaskSchedulers.Dispose();
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Error while disposing task schedulers");
      }

      try
      {
        this.mSharedResources.Dispose();
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Error while disposing shared resources");
      }

      GC.SuppressFinalize(this);
    }
  }
}
