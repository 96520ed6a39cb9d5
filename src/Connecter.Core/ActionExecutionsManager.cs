/*
 * Runs an IExecutableAction on the thread pool and hands back its task, in a plain form and a
 * result-returning form. Cancellation passes through unlogged, while any other exception is logged
 * with the action's runtime type name and rethrown, so the returned task still faults.
 */
namespace Connecter
{
    using System;
    using System.Threading.Tasks;
    using sybelio.Diagnostics;

    public class ActionExecutionsManager
    {
        public Task ExecuteAsync(IExecutableAction action)
        {
            // Task.Run also moves any synchronous work the action does before its first await off
            // the caller's thread.
            return Task.Run(async () =>
            {
                try
                {
                    await action.ExecuteAsync().ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while executing action {0}", action.GetType().Name);
                    throw;
                }
            });
        }

        public Task<TResult> ExecuteAsync<TResult>(IExecutableAction<TResult> action)
        {
            return Task.Run(async () =>
            {
                try
                {
                    return await action.ExecuteAsync().ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while executing action {0}", action.GetType().Name);
                    throw;
                }
            });
        }
    }
}
