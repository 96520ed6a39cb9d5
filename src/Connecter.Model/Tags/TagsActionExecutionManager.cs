/*
 * Runs tag actions on the thread pool through Task.Run, with one overload for actions without a
 * result and one for actions that return a value. Any exception is logged with the action's type
 * name and rethrown, so the returned task still faults with it.
 */
using sybelio.Diagnostics;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using System;
using System.Threading.Tasks;

namespace Connecter.Model.Tags
{
    internal class TagsActionExecutionManager
    {
        #region Public Interface

        public Task ExecuteActionAsync(ITagsAction action)
        {
            return Task.Run(async () =>
            {
                try
                {
                    await action.ExecuteAsync().ConfigureAwait(continueOnCapturedContext: false);
                }
                catch (Exception exc)
                {
                    Log.Error(exc, "Error while executing tags action {0}", action.GetType().Name);
                    // The bare throw keeps the original stack trace while letting callers observe
                    // the failure.
                    throw;
                }
            });
        }

        public Task<TResult> ExecuteActionAsync<TResult>(ITagsAction<TResult> action)
        {
            return Task.Run(async () =>
            {
                try
                {
                    return await action.ExecuteAsync().ConfigureAwait(continueOnCapturedContext: false);
                }
                catch (Exception exc)
                {
                    Log.Error(exc, "Error while executing tags action {0}", action.GetType().Name);
                    throw;
                }
            });
        }

        #endregion
    }
}
