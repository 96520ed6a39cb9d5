/*
 * Base class for the steps that a web catalog event dispatcher runs in turn. The constructor takes
 * its shared services from the dispatcher. LoopAsync repeatedly checks whether execution may
 * continue, takes the shared lock and reads stored sync progress. It then either hands off to the
 * step named in that progress or runs the subclass action and acts on the StepAction it returns.
 * Progress changes (current step, syncer, error) are saved through the progress storage, and every
 * status change goes through the Status setter, which notifies first the subclass hook and then
 * event subscribers.
 */
using Connecter.Components.WebCatalogsEventsDispatcher;
using Connecter.Teamwork.Components.WebCatalogsEventDispatcher;
using sybelio;
using sybelio.Diagnostics;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    /// <summary>
    /// A subclass supplies Type, ProceedCore and StopCore, and typically calls LoopAsync with its
    /// own action.
    /// </summary>
    internal abstract class StepBase : IStep
    {
        public abstract StepType Type { get; }

        protected readonly ILocker mLocker;

        protected readonly IProgressStorage mProgressStorage;
        protected readonly ITeamworkModuleState mTeamworkModuleState;
        protected readonly IDedicatedSyncerStorage mDedicatedSyncerStorage;
        protected readonly IHostedTeamworkWorkspaceManager mHostedTeamworkWorkspaceManager;
        protected readonly WebCatalogsEventDispatcher mWebCatalogsEventDispatcher;
        protected readonly ExecutionChecker mExecutionChecker;

        protected readonly IHostedTeamworkWorkspaceUser mCurrentUser;
        protected readonly IHostedTeamworkWorkspace mHostedTeamworkWorkspace;

        /// <summary>
        /// Cancel replaces this source, so a token obtained earlier stays cancelled while later
        /// calls to GetCancellationToken get a fresh one.
        /// </summary>
        private CancellationTokenSource mCancellationTokenSource;
        private StepStatus mStatus;

        public StepBase(
            WebCatalogsEventDispatcher webCatalogsEventDispatcher)
        {
            mWebCatalogsEventDispatcher = webCatalogsEventDispatcher;
            mLocker = mWebCatalogsEventDispatcher.Locker;
            mProgressStorage = mWebCatalogsEventDispatcher.ProgressStorage;
            mTeamworkModuleState = webCatalogsEventDispatcher.TeamworkModuleState;
            mDedicatedSyncerStorage = mWebCatalogsEventDispatcher.DedicatedSyncerStorage;
            mHostedTeamworkWorkspaceManager = webCatalogsEventDispatcher.HostedTeamworkWorkspaceManager;
            mExecutionChecker = mWebCatalogsEventDispatcher.ExecutionChecker;

            // The module's active user and workspace must be the hosted kinds; otherwise these
            // casts throw while the step is being constructed.
            mCurrentUser = (IHostedTeamworkWorkspaceUser)mTeamworkModuleState.ActiveUser;
            mHostedTeamworkWorkspace = (IHostedTeamworkWorkspace)mTeamworkModuleState.ActiveWorkspace;

            mCancellationTokenSource = new CancellationTokenSource();

            mStatus = StepStatus.NotStarted;
        }

        /// <summary>
        /// The default does nothing and returns an already completed task.
        /// </summary>
        public virtual Task OnSwitchedToAsync()
        {
            return Task.FromResult(true);
        }

        public void Proceed()
        {
            // Status is set before ProceedCore, so subscribers see Starting before any subclass
            // work begins.
            Status = StepStatus.Starting;
            ProceedCore();
        }

        public void Stop()
        {
            // Subclass stop logic runs first, and only then is Stopped reported.
            StopCore();
            Status = StepStatus.Stopped;
        }

        /// <summary>
        /// This cancels the current token and then swaps in a new source, so a running loop ends
        /// while a later loop can start with an uncancelled token.
        /// </summary>
        protected void Cancel()
        {
            mCancellationTokenSource.Cancel();
            mCancellationTokenSource = new CancellationTokenSource();
        }

        protected async Task LoopAsync(Func<WebCatalogSyncProgress, CancellationToken, Task<StepAction>> action)
        {
            // The token is read once, so a Cancel during this loop ends this loop only.
            var cancellationToken = GetCancellationToken();

            while (true)
            {
                try
                {
                    // This check runs before waiting on the lock, so a step that should not run
                    // does not queue for it.
                    var shouldContinue = await ShouldContinueExecutionAsync(cancellationToken).ConfigureAwait(false);
                    if (!shouldContinue)
                    {
                        Status = StepStatus.Stopped;
                        break;
                    }

                    using (await mLocker.AcquireLockAsync(cancellationToken).ConfigureAwait(false))
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // The check is repeated under the lock because conditions may have changed
                        // while waiting for it.
                        var shouldExecute = await ShouldContinueExecutionAsync(cancellationToken).ConfigureAwait(false);
                        if (!shouldExecute)
                        {
                            Status = StepStatus.Stopped;
                            break;
                        }

                        Status = StepStatus.Started;

                        var progress = await mProgressStorage.GetSyncProgressAsync().ConfigureAwait(false);

                        // If the stored progress names another step type, control passes to that
                        // step and this loop exits without running the action.
                        if (ShouldSwitchStep(progress))
                        {
                            await mWebCatalogsEventDispatcher.SwitchToStepByTypeAsync(progress.CurrentStepType).ConfigureAwait(false);
                            break;
                        }

                        await UpdateSyncerIfNecessaryAsync(progress).ConfigureAwait(false);

                        // Failures inside the action, other than cancellation, come back as
                        // ContinueLoop after being recorded in progress.
                        var nextAction = await ExecuteActionAsync(progress, action, cancellationToken).ConfigureAwait(false);

                        // Cancellation during the action lands in the catch below, which ends the
                        // loop.
                        cancellationToken.ThrowIfCancellationRequested();

                        if (nextAction == StepAction.StopLoop)
                        {
                            break;
                        }
                        else if (nextAction == StepAction.StopProcessing)
                        {
                            Status = StepStatus.Stopped;
                            break;
                        }
                        else if (nextAction == StepAction.SwithToNextStep)
                        {
                            await SwitchToNextStepAsync(progress).ConfigureAwait(false);
                            break;
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // On cancellation the loop ends and Status is set to Started.
                    Status = StepStatus.Started;
                    break;
                }
                catch (Exception ex)
                {
                    // Any other exception is logged, and the loop tries again after the delay.
                    Log.Error(ex, "Unexpected error while executing step action");
                }

                // After a ContinueLoop result or a logged error, the next pass starts 60 seconds
                // later. Cancellation during this wait throws out of LoopAsync, because the delay
                // sits outside the try.
                await Task.Delay(TimeSpan.FromSeconds(60), cancellationToken).ConfigureAwait(false);
            }
        }

        protected Task<bool> ShouldContinueExecutionAsync(CancellationToken cancellationToken)
        {
            return mExecutionChecker.ShouldContinueExecutionAsync(cancellationToken);
        }

        protected virtual void OnStatusChanged(StepStatus oldValue, StepStatus value) { }

        protected CancellationToken GetCancellationToken()
        {
            return mCancellationTokenSource.Token;
        }

        private async Task UpdateSyncerIfNecessaryAsync(WebCatalogSyncProgress progress)
        {
            // Progress is saved only when the stored syncer differs from this instance's, which
            // avoids a write on every pass.
            if (progress.CurrentSyncer != SyncerInfo)
            {
                progress.CurrentSyncer = SyncerInfo;

                await mProgressStorage.SaveSyncProgressAsync(progress).ConfigureAwait(false);
            }
        }

        private bool ShouldSwitchStep(WebCatalogSyncProgress progress)
        {
            return Type != progress.CurrentStepType;
        }

        private async Task<StepAction> ExecuteActionAsync(WebCatalogSyncProgress progress, Func<WebCatalogSyncProgress, CancellationToken, Task<StepAction>> action, CancellationToken cancellationToken)
        {
            // Cancellation is rethrown to the caller. Authentication and other exceptions are
            // stored in progress, and the result is forced to ContinueLoop, so the loop retries
            // after its delay.
            StepAction nextAction = StepAction.ContinueLoop;
            Exception exception = null;
            AuthenticationException authException = null;

            try
            {
                nextAction = await action(progress, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (AuthenticationException ex)
            {
                authException = ex;
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            if (authException != null)
            {
                nextAction = StepAction.ContinueLoop;
                await OnAuthExceptionAsync(progress, authException).ConfigureAwait(false);
            }
            else if (exception != null)
            {
                nextAction = StepAction.ContinueLoop;
                await OnUnexpectedExceptionAsync(progress, exception).ConfigureAwait(false);
            }

            return nextAction;
        }

        private async Task OnAuthExceptionAsync(WebCatalogSyncProgress progress, AuthenticationException ex)
        {
            // The error is built the same way as for any unexpected failure, then saved with the
            // progress.
            var error = ProgressErrorFactory.ForUnexpectedError(Type, ex, mTeamworkModuleState.ApplicationGUID);
            progress.Error = error;

            await mProgressStorage.SaveSyncProgressAsync(progress).ConfigureAwait(false);
        }

        private async Task OnUnexpectedExceptionAsync(WebCatalogSyncProgress progress, Exception ex)
        {
            // The error is attached to the progress and persisted, so it is kept in the stored
            // progress.
            var error = ProgressErrorFactory.ForUnexpectedError(Type, ex, mTeamworkModuleState.ApplicationGUID);
            progress.Error = error;

            await mProgressStorage.SaveSyncProgressAsync(progress).ConfigureAwait(false);
        }

        private async Task SwitchToNextStepAsync(WebCatalogSyncProgress progress)
        {
            // When there is no next step, nothing is saved or switched, but the calling loop still
            // exits.
            var nextStep = Type.NextStepType;
            if (nextStep == StepType.None)
            {
                return;
            }

            progress.CurrentStepType = nextStep;

            // The new step type is saved before switching, so the next step's loop reads its own
            // type as current and does not hand control back.
            await mProgressStorage.SaveSyncProgressAsync(progress).ConfigureAwait(false);

            await mWebCatalogsEventDispatcher.SwitchToStepByTypeAsync(nextStep).ConfigureAwait(false);
        }


        #region IStep implementation

        #region Events

        /// <summary>
        /// Raised after OnStatusChanged, with the old and new status.
        /// </summary>
        public event OldNewValueEventHandler<StepStatus> StatusChanged;

        #endregion // Events

        #endregion // IStep implementation

        #region Protected methods

        protected Guid WebCatalogGuid
        {
            get { return mWebCatalogsEventDispatcher.WebCatalogGuid; }
        }

        /// <summary>
        /// This is the syncer recorded in progress by UpdateSyncerIfNecessaryAsync.
        /// </summary>
        protected SyncerInfo SyncerInfo
        {
            get { return mWebCatalogsEventDispatcher.ThisInstanceSyncerInfo; }
        }

        protected WebCatalogDetails WebCatalogDetails
        {
            get { return mWebCatalogsEventDispatcher.WebCatalogDetails; }
        }

        protected abstract void ProceedCore();
        protected abstract void StopCore();

        #endregion

        public StepStatus Status
        {
            get { return mStatus; }
            set
            {
                // Setting the same value again raises no notifications.
                if (mStatus == value) { return; }

                var oldValue = mStatus;
                mStatus = value;

                // The subclass hook runs before external subscribers.
                OnStatusChanged(oldValue, value);

                RaiseStatusChanged(oldValue, value);
            }
        }

        private void RaiseStatusChanged(StepStatus oldValue, StepStatus newValues)
        {
            // The handler is copied to a local, so a subscriber removed between the null check and
            // the call cannot cause a null invocation.
            var statusChanged = this.StatusChanged;

            if (statusChanged != null)
            {
                statusChanged(this, new OldNewValueEventArgs<StepStatus>(oldValue, newValues));
            }
        }
    }
}
