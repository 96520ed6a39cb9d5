/*
 * Runs caller-supplied delegates against a workspace query context or a command context, either
 * synchronously or as a Task. Func overloads hand back the delegate's result, while Action
 * overloads return nothing or a bare Task. Async queries may take a cancellation token, and async
 * commands may take WorkspaceCommandOptions. The provider is disposable.
 */
using Connecter.DataAccess;
using System;
using System.Threading.Tasks;

namespace Connecter.Model
{
    public interface IWorkspaceServiceProvider : IDisposable
    {
        TResult StartWorkspaceQuery<TResult>(Func<IWorkspaceQueryContext, TResult> action);

        void StartWorkspaceQuery(Action<IWorkspaceQueryContext> action);

        TResult StartWorkspaceCommand<TResult>(Func<IWorkspaceCommandContext, TResult> action);

        void StartWorkspaceCommand(Action<IWorkspaceCommandContext> action);

        Task StartWorkspaceQueryAsync(Action<IWorkspaceQueryContext> action);

        Task StartWorkspaceQueryAsync(Action<IWorkspaceQueryContext> action, System.Threading.CancellationToken cancellation);

        Task<TResult> StartWorkspaceQueryAsync<TResult>(Func<IWorkspaceQueryContext, TResult> action);

        Task<TResult> StartWorkspaceQueryAsync<TResult>( Func<IWorkspaceQueryContext, TResult> action, System.Threading.CancellationToken cancellation);

        Task StartWorkspaceCommandAsync(Action<IWorkspaceCommandContext> action);

        /// <summary>
        /// Command overloads accept options but never a cancellation token.
        /// </summary>
        Task StartWorkspaceCommandAsync(WorkspaceCommandOptions options, Action<IWorkspaceCommandContext> action);

        Task<TResult> StartWorkspaceCommandAsync<TResult>(Func<IWorkspaceCommandContext, TResult> action);

        Task<TResult> StartWorkspaceCommandAsync<TResult>(WorkspaceCommandOptions options, Func<IWorkspaceCommandContext, TResult> action);
    }
}
