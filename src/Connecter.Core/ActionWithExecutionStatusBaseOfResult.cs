/*
 * Generic form of the status-tracking action. ExecuteAsync runs on the thread pool, awaits
 * ExecuteCoreAsync for a TResult and lets the subclass decide the status from that result.
 * GetCancelledResult and GetFailedResult turn cancellation and failure into results, so every path
 * yields a result from which GetStatusMessage builds StatusMessage. FinishedWithStatus then stamps
 * FinishedAt, passes the result to the finish hook and sets Status last, and the same result is
 * returned to the caller.
 */
using System;
using System.Threading.Tasks;
using sybelio.Diagnostics;

namespace Connecter
{
    public abstract partial class ActionWithExecutionStatusBase<TResult> : IActionWithExecutionStatusBaseImpl, IActionWithExecutionStatus<TResult>, IActionWithExecutionStatusBase, IContainCreatedAt
        where TResult : class
    {
        #region Executing

        protected abstract TResult GetCancelledResult();
        protected abstract ActionExecutionStatus GetStatusFromResult(TResult result);
        protected abstract Task<TResult> ExecuteCoreAsync();
        protected abstract string GetStatusMessage(TResult result);
        protected abstract TResult GetFailedResult(Exception ex);

        public Task<TResult> ExecuteAsync()
        {
            return Task.Run(async () =>
            {
                TResult executionResult = default(TResult);

                var canRun = await TryChangeStatusToRunningIfNotCancelledAsync().ConfigureAwait(false);

                var executionStatus = ActionExecutionStatus.NotRunning;

                if (canRun)
                {
                    StartedAt = DateTime.Now;

                    try
                    {
                        executionResult = await ExecuteCoreAsync().ConfigureAwait(false);
                        // A result that completes without throwing can still map to Failed or any
                        // other status, as the subclass chooses.
                        executionStatus = GetStatusFromResult(executionResult);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation yields the same cancelled result whether the work throws it
                        // or running was refused before it started.
                        executionResult = GetCancelledResult();
                        executionStatus = ActionExecutionStatus.Cancelled;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error while executing action");
                        executionStatus = ActionExecutionStatus.Failed;
                        executionResult = GetFailedResult(ex);

                        OnExecutionFailed(ex);
                    }
                }
                else
                {
                    executionResult = GetCancelledResult();
                    executionStatus = ActionExecutionStatus.Cancelled;
                }

                // The message is derived from the result on all paths, including the failed and
                // cancelled results.
                StatusMessage = GetStatusMessage(executionResult);
                FinishedWithStatus(executionResult, executionStatus);
                return executionResult;
            });
        }

        protected void FinishedWithStatus(TResult result, ActionExecutionStatus status)
        {
            FinishedAt = DateTime.Now;

            OnExecutionFinished(result);

            Status = status;
        }

        protected virtual void OnFinishingExecution(TResult result, ActionExecutionStatus status) { }

        protected virtual void OnExecutionFinished(TResult result) { }


        #endregion Executing


    }
}
