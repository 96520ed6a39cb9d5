/*
 * Runs an action's work on the thread pool and records its lifecycle. ExecuteAsync first asks
 * whether running may begin, then stamps StartedAt, awaits the subclass's ExecuteCoreAsync, and
 * maps the outcome to a status and a status message. Every path ends in FinishedWithStatus, which
 * stamps FinishedAt, calls the finish hook and only then sets Status. The three message methods
 * are virtual defaults that subclasses can override.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using sybelio;
using sybelio.Diagnostics;

namespace Connecter
{
    public abstract partial class ActionWithExecutionStatusBase : IActionWithExecutionStatusBaseImpl, IActionWithExecutionStatus, IActionWithExecutionStatusBase, IContainCreatedAt
    {
        #region Executing

        protected abstract Task ExecuteCoreAsync();

        public Task ExecuteAsync()
        {
            return Task.Run(async () =>
            {
                // When this returns false, no work runs and the action is reported as cancelled
                // with the cancelled message.
                var canRun = await TryChangeStatusToRunningIfNotCancelledAsync().ConfigureAwait(false);

                var executionStatus = ActionExecutionStatus.NotRunning;

                if (canRun)
                {
                    StartedAt = DateTime.Now;

                    try
                    {
                        await ExecuteCoreAsync().ConfigureAwait(false);
                        StatusMessage = GetSuccessfulStatusMessage();
                        executionStatus = ActionExecutionStatus.Successful;
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is caught before the general handler, so it is neither
                        // logged nor reported as a failure.
                        StatusMessage = GetCancelledStatusMessage();
                        executionStatus = ActionExecutionStatus.Cancelled;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error while executing action");
                        StatusMessage = GetFailedStatusMessage(ex);
                        executionStatus = ActionExecutionStatus.Failed;

                        OnExecutionFailed(ex);
                    }
                }
                else
                {
                    StatusMessage = GetCancelledStatusMessage();
                    executionStatus = ActionExecutionStatus.Cancelled;
                }

                // Each branch above overwrites NotRunning, so the status passed here is always
                // Successful, Cancelled or Failed.
                FinishedWithStatus(executionStatus);
            });
        }

        protected void FinishedWithStatus(ActionExecutionStatus status)
        {
            FinishedAt = DateTime.Now;

            OnExecutionFinished();

            // Status is assigned last, so anything reacting to it already sees FinishedAt and the
            // effects of OnExecutionFinished.
            Status = status;
        }

        protected virtual void OnExecutionFinished() { }

        protected virtual string GetFailedStatusMessage(Exception ex)
        {
            return "Unexpected error occured";
        }

        protected virtual string GetCancelledStatusMessage()
        {
            return "The task was cancelled";
        }

        protected virtual string GetSuccessfulStatusMessage()
        {
            return string.Empty;
        }

        #endregion Executing
    }
}
