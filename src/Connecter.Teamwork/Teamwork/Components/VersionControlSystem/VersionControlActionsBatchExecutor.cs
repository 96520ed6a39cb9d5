using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Threading;
using sybelio;
using sybelio.Diagnostics;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    /// <summary>
    /// auxiliary class to execute actions
    /// </summary>
    internal class VersionControlActionsBatchExecutor
    {
        private const int MaxFinishedActionCount = 100;
        private readonly object mActionsLock = new object();
        private readonly AsyncLock mActionsAsyncLock = new AsyncLock();
        private readonly AsyncLock mDownloadsAsyncLock = new AsyncLock();

        /// <summary>
        /// List of actions 
        /// </summary>
        private ImmutableArray<IVersionControlItemAction> mActions = ImmutableArray<IVersionControlItemAction>.Empty;

        /// <summary>
        /// List of actions
        /// </summary>
        public IEnumerable<IVersionControlItemAction> Actions
        {
            // The array is immutable and replaced as a whole under the lock. Readers therefore get
            // a consistent snapshot without locking, though later additions or removals are not
            // seen through it.
            get { return this.mActions; }
        }

        /// <summary>
        /// available actions event
        /// </summary>
        public event SingleValueArgsEventHandler<IEnumerable<IVersionControlItemAction>> ActionsAvailable;
        /// <summary>
        /// actions removed event
        /// </summary>
        public event SingleValueArgsEventHandler<IEnumerable<Guid>> ActionsRemoved;
        /// <summary>
        /// action started
        /// </summary>
        public event SingleValueArgsEventHandler<IVersionControlItemAction> ActionStarted;
        /// <summary>
        /// action finished
        /// </summary>
        public event SingleValueArgsEventHandler<IVersionControlItemAction> ActionFinished;

        /// <summary>
        /// constructor
        /// </summary>
        public VersionControlActionsBatchExecutor(IPermissionsManager permissionsManager, IPopupNotificationsQueue popupNotificationsQueue)
        {
            this.mPermissionsManager = permissionsManager;
            this.mPopupNotificationsQueue = popupNotificationsQueue;
        }

        /// <summary>
        /// check if there is any action running or pending for a version control item
        /// </summary>
        public Task<bool> HasRunningOrPendingActionsForItemAsync(IBaseItem item, CancellationToken cancellation)
        {
            return Task.Run(() =>
            {
                lock (this.mActionsLock)
                {
                    // Items are compared by reference, so a different instance that stands for the
                    // same item does not count as a match.
                    return this.mActions.Where(a => a.Status == ActionExecutionStatus.NotRunning || a.Status == ActionExecutionStatus.Running).
                        Any(a => ReferenceEquals(a.Item, item));
                }
            }, cancellation);
        }

        /// <summary>
        /// gets all actions
        /// </summary>
        public Task<IEnumerable<IVersionControlItemAction>> GetAllActionsAsync(CancellationToken cancellation)
        {
            // This returns the current snapshot synchronously; the cancellation token is not
            // observed.
            return Task.FromResult(this.mActions.AsEnumerable());
        }

        /// <summary>
        /// removes finished and cancelled actions 
        /// </summary>
        public Task RemoveFinishedActionsAsync()
        {
            return Task.Run(() =>
            {
                lock (this.mActionsLock)
                {
                    // Reads Actions under the lock so the same snapshot is filtered and then
                    // removed.
                    var finishedActionsToRemove = Actions.Where(a => a.HasFinishedExecutionOrIsCancelled()).ToArray();
                    if (finishedActionsToRemove.Any())
                        RemoveActionsNonLocking(finishedActionsToRemove);
                }
            });
        }

        /// <summary>
        /// executes an action
        /// </summary>
        public async Task<IVersionControlActionResult> ExecuteAsync(VersionControlItemAction action)
        {
            // This is a single-element batch, so First always has a result to return if the batch
            // returns one result per action.
            var results = await this.ExecuteAsync(new[] { action }).ConfigureAwait(false);
            return results.First();
        }

        /// <summary>
        /// executes an action
        /// </summary>
        public async Task<TResult> ExecuteAsync<TResult>(VersionControlItemAction action) where TResult : IVersionControlActionResult
        {
            var results = await this.ExecuteAsync<TResult>(new[] { action }).ConfigureAwait(false);
            return results.First();
        }

        /// <summary>
        /// executes all relevant actions
        /// </summary>
        public async Task<IEnumerable<IVersionControlActionResult>> ExecuteAsync(IReadOnlyList<VersionControlItemAction> actions)
        {
            // add actions
            this.AddActions(actions);

            // execute actions in batch
            var batch = new VersionControlActionsBatch(this.mPopupNotificationsQueue, this.GetLock(actions.First().Type), actions);
            // The lock is chosen from the first action's type only, so a mixed batch runs under
            // that one lock. An empty list throws at First after the empty batch has already been
            // added.
            return await batch.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// executes all relevant actions and returns results of a specific type
        /// </summary>
        public async Task<IEnumerable<TResult>> ExecuteAsync<TResult>(IReadOnlyList<VersionControlItemAction> actions)
        {
            // add actions
            this.AddActions(actions);

            // execute actions in batch
            var batch = new VersionControlActionsBatch(this.mPopupNotificationsQueue, this.GetLock(actions.First().Type), actions);
            return await batch.ExecuteAsync<TResult>().ConfigureAwait(false);
        }

        /// <summary>
        /// adds actions
        /// </summary>
        private void AddActions(IEnumerable<IVersionControlItemAction> actions)
        {
            // check action permissions 
            this.VerifyPermissions(actions);

            // add action
            lock (this.mActionsLock)
            {
                foreach (var action in actions)
                {
                    // If the same action is added twice, it gets a second subscription, and its
                    // started events are raised twice.
                    action.StatusChanged += this.OnActionStatusChangedEventHandler;
                }
                // Handlers are attached before the actions become visible in the list, so no
                // status change of a listed action is missed.
                this.mActions = this.mActions.AddRange(actions);
            }

            // raise
            this.RaiseActionsAvailable(actions);
        }

        /// <summary>
        /// removes a list of given actions non-locking
        /// </summary>
        private void RemoveActionsNonLocking(IEnumerable<IVersionControlItemAction> actions)
        {
            // Callers must hold mActionsLock. The removal event is raised while the lock is held,
            // so handlers that call back into locking members of this class run on that same
            // thread.
            this.mActions = this.mActions.RemoveRange(actions);
            this.RaiseActionsRemoved(actions.Select(a => a.Guid).ToArray());
        }

        /// <summary>
        /// removed finished or cancelled actions if the number of actions has exceeded a predefined threshold
        /// </summary>
        private void ReduceActionsCollectionIfNecessary()
        {
            // Pruning is called from an event handler, so an exception here is logged rather than
            // passed back into the action that raised the status change.
            try
            {
                lock (this.mActionsLock)
                {
                    if (this.mActions.Length > MaxFinishedActionCount)
                    {
                        var numFinishedOrCancelledActions = this.mActions.Length - MaxFinishedActionCount;
                        // Only the oldest (Length - 100) entries are checked, and only finished or
                        // cancelled ones among them are removed. Pending or running actions are
                        // never dropped, so the list can stay above 100. Example: with 130
                        // actions, the first 30 are checked; if 12 of them are finished, 118
                        // remain.
                        var actionsToRemove = this.mActions.Take(numFinishedOrCancelledActions).Where(a => a.HasFinishedExecutionOrIsCancelled()).ToArray();
                        if (actionsToRemove.Any())
                            RemoveActionsNonLocking(actionsToRemove);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while cleanin actions");
            }
        }

        /// <summary>
        /// verifies action permissions
        /// </summary>
        private void VerifyPermissions(IEnumerable<IVersionControlItemAction> actions)
        {
            foreach (var action in actions)
            {
                // Permissions for every action are verified before any of them is added. If one
                // check throws, none of the batch is added or announced.
                this.mPermissionsManager.VerifyPermissions(action.Permissions);
            }
        }

        /// <summary>
        /// state changed event handler for actions
        /// </summary>
        private void OnActionStatusChangedEventHandler(object sender, EventArgs e)
        {
            var action = (VersionControlItemAction)sender;
            switch (action.Status)
            {
                case ActionExecutionStatus.Running:
                    RaiseActionStarted(action);
                    break;
                case ActionExecutionStatus.Cancelled:
                    // Cancelled actions unsubscribe without raising ActionFinished, so listeners
                    // never see a finish event for them. They stay in the list until they are
                    // pruned or RemoveFinishedActionsAsync runs.
                    action.StatusChanged -= OnActionStatusChangedEventHandler;
                    break;
                case ActionExecutionStatus.Failed:
                case ActionExecutionStatus.Successful:
                    action.StatusChanged -= OnActionStatusChangedEventHandler;
                    RaiseActionFinished(action);
                    break;
                default:
                    // Any other status also ends the subscription, so later status changes of that
                    // action are not reported.
                    action.StatusChanged -= OnActionStatusChangedEventHandler;
                    break;
            }

            // This runs after every status change, so pruning happens as actions complete rather
            // than on a timer. The handler can run on the action's own thread, which is why the
            // reduction takes the list lock.
            this.ReduceActionsCollectionIfNecessary();
        }

        /// <summary>
        /// raises the ActionsAvailable event
        /// </summary>
        private void RaiseActionsAvailable(IEnumerable<IVersionControlItemAction> actions)
        {
            var handler = this.ActionsAvailable;
            if (handler != null) handler(this, new SingleValueEventArgs<IEnumerable<IVersionControlItemAction>>(actions));
        }

        /// <summary>
        /// raises the ActionsRemoved event
        /// </summary>
        private void RaiseActionsRemoved(IEnumerable<Guid> actionGuid)
        {
            var handler = this.ActionsRemoved;
            if (handler != null) handler(this, new SingleValueEventArgs<IEnumerable<Guid>>(actionGuid));
        }

        /// <summary>
        /// raises the ActionStarted event
        /// </summary>
        private void RaiseActionStarted(IVersionControlItemAction action)
        {
            var handler = this.ActionStarted;
            if (handler != null) handler(this, new SingleValueEventArgs<IVersionControlItemAction>(action));
        }

        /// <summary>
        /// raises the ActionFinished event
        /// </summary>
        private void RaiseActionFinished(IVersionControlItemAction action)
        {
            var handler = this.ActionFinished;
            if (handler != null) handler(this, new SingleValueEventArgs<IVersionControlItemAction>(action));
        }

        private AsyncLock GetLock(VersionControlActionType actionType)
        {
            switch (actionType)
            {
                case VersionControlActionType.DownloadVersionForReview:
                case VersionControlActionType.DownloadVariantForReview:
                    // Version and variant downloads share one lock, and all other action
                    // types share another. A long download therefore does not block other kinds of
                    // jobs, and the reverse.
                    return this.mDownloadsAsyncLock;
            }

            return this.mActionsAsyncLock;
        }

        private readonly IPermissionsManager mPermissionsManager;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;

    }
}
