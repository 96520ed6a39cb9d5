/*
 * Keeps track of preview-generation actions from the moment they are submitted until they are
 * cleared. ExecuteAsync checks permissions, then adds the actions to an in-memory immutable list
 * and saves them through ActionsStorage. It raises ActionsAvailable and then runs the actions as a
 * batch. After that, each action's StatusChanged events decide what happens: Running raises
 * ActionStarted, and an end status unsubscribes the handler, moves the action's state from
 * ActionsStorage to FinishedActionsStorage and drops it from the list. GetAllActionsAsync combines
 * the list with the finished states, and RemoveFinishedActionsAsync clears both and reports the
 * removed Guids. Every replacement of mActions happens under mAddRemoveActionsLock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Threading;
using sybelio;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    internal class GeneratePreviewsActionsExecutor
    {
        private readonly ActionsStorage mActionsStorage;
        private readonly FinishedActionsStorage mFinishedActionsStorage;
        private readonly IPermissionsManager mPermissionsManager;

        /// <summary>
        /// Returns the current snapshot. Adding or removing actions assigns a new array to the
        /// field, so a snapshot someone is already enumerating never changes.
        /// </summary>
        public IEnumerable<IGeneratePreviewsAction> Actions => mActions;

        public event SingleValueArgsEventHandler<IEnumerable<IGeneratePreviewsAction>> ActionsAvailable;
        public event SingleValueArgsEventHandler<IEnumerable<Guid>> ActionsRemoved;

        public event SingleValueArgsEventHandler<IGeneratePreviewsAction> ActionStarted;
        public event SingleValueArgsEventHandler<IGeneratePreviewsAction> ActionFinished;

        /// <summary>
        /// Stays true until the first GetAllActionsAsync call, so the finished-actions collection
        /// is asked to shrink only once per instance.
        /// </summary>
        private bool mReduceActions = true;
        /// <summary>
        /// When false, a cancelled action leaves its state in ActionsStorage and is not recorded as
        /// finished. It is only dropped from the running list.
        /// </summary>
        private bool mHandleCanceledTasks = true;
        /// <summary>
        /// Every batch gets this lock, so batches from separate ExecuteAsync calls share it. This
        /// class does not take it itself.
        /// </summary>
        private readonly AsyncLock mActionsAsyncLock = new AsyncLock();
        private readonly AsyncLock mAddRemoveActionsLock = new AsyncLock();
        private ImmutableArray<IGeneratePreviewsAction> mActions = ImmutableArray<IGeneratePreviewsAction>.Empty;

        public GeneratePreviewsActionsExecutor(ActionsStorage actionsStorage,
            FinishedActionsStorage finishedActionsStorage,
            IPermissionsManager permissionsManager)
        {
            mActionsStorage = actionsStorage;
            mPermissionsManager = permissionsManager;
            mFinishedActionsStorage = finishedActionsStorage;
        }

        /// <summary>
        /// The result is the running actions followed by the stored finished states. For example, 2
        /// running actions and 3 stored states give 5 items. AddRange returns a new array, so
        /// mActions itself is not changed.
        /// </summary>
        public async Task<IEnumerable<IGeneratePreviewsAction>> GetAllActionsAsync(CancellationToken cancellation)
        {
            if (mReduceActions)
            {
                mReduceActions = false;
                mFinishedActionsStorage.ReduceActionsCollectionIfNecessaryAsync();
            }

            var states = await mFinishedActionsStorage.GetStatesAsync(cancellation).ConfigureAwait(false);
            if (states.Any())
            {
                return mActions.AddRange(states).ToImmutableArray();
            }
            return mActions;
        }

        /// <summary>
        /// Runs on the thread pool under the add/remove lock. It removes finished or cancelled
        /// actions from the list and clears FinishedActionsStorage, then raises one ActionsRemoved
        /// event with both sets of Guids, or none if nothing was removed.
        /// </summary>
        public Task RemoveFinishedActionsAsync()
        {
            return Task.Run(async () =>
            {
                using (var ignored = await mAddRemoveActionsLock.AcquireLockAsync().ConfigureAwait(false))
                {
                    // ToArray captures the matches before RemoveRange replaces mActions.
                    var canceled = mActions.Where(a => a.HasFinishedExecutionOrIsCancelled()).ToArray();
                    var removedGuids = new List<Guid>();

                    if (canceled.Any())
                    {
                        mActions = mActions.RemoveRange(canceled);
                        removedGuids.AddRange(canceled.Select(a => a.Guid));
                    }

                    var guids = await mFinishedActionsStorage.GetGuidsAsync().ConfigureAwait(false);
                    if (guids.Any())
                    {
                        await mFinishedActionsStorage.ClearAsync().ConfigureAwait(false);
                        removedGuids.AddRange(guids);
                    }

                    if (removedGuids.Any())
                    {
                        RaiseActionsRemoved(removedGuids);
                    }
                }
            });
        }

        /// <summary>
        /// This only affects how the Cancelled status is handled in
        /// OnActionStatusChangedEventHandler.
        /// </summary>
        public void DisableCanceledTasksHandling()
        {
            mHandleCanceledTasks = false;
        }

        /// <summary>
        /// The actions are registered and announced before the batch starts, so listeners and
        /// GetAllActionsAsync can already see them. The results come from the batch alone.
        /// </summary>
        public async Task<IEnumerable<GenerateItemPreviewsWithStudioResult>> ExecuteAsync(
                IReadOnlyList<GeneratePreviewWithStudioAction> actions)
        {
            await AddActionsAsync(actions).ConfigureAwait(false);
            var batch = new GeneratePreviewsActionsBatch(mActionsAsyncLock, actions);
            return await batch.ExecuteAsync().ConfigureAwait(false);
        }

        private async Task AddActionsAsync(IEnumerable<GeneratePreviewWithStudioAction> actions)
        {
            // Runs before the lock is taken. If any permission check throws, none of the actions
            // is subscribed, stored or announced.
            VerifyPermissions(actions);

            using (await mAddRemoveActionsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                foreach (var action in actions)
                {
                    action.StatusChanged += OnActionStatusChangedEventHandler;
                }
                mActions = mActions.AddRange(actions);

                SaveActionsToDiskStorage(actions);
            }
            // Raised after the lock is released, so handlers that add or remove actions do not
            // wait on this call.
            RaiseActionsAvailable(actions);
        }

        /// <summary>
        /// Remove returns the same contents if the action is not in the array, so handling the same
        /// action twice causes no error.
        /// </summary>
        private async Task RemoveActionFromRunningActionsAsync(IGeneratePreviewsAction action)
        {
            using (await mAddRemoveActionsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                mActions = mActions.Remove(action);
            }
        }

        private void VerifyPermissions(IEnumerable<IGeneratePreviewsAction> actions)
        {
            foreach (var action in actions)
            {
                foreach (var permission in action.Permissions)
                {
                    mPermissionsManager.VerifyPermissions(permission);
                }
            }
        }

        private void SaveActionsToDiskStorage(IEnumerable<GeneratePreviewWithStudioAction> actions)
        {
            mActionsStorage.AddActionsAsync(actions);
        }

        private void RemoveActionFromDiskStorage(GeneratePreviewWithStudioAction action)
        {
            mActionsStorage.RemoveStateForAction(action);
        }

        /// <summary>
        /// Each end status unsubscribes the handler, so later status changes of that action are
        /// ignored. The removal from the running list is started but not awaited, so the handler
        /// returns before the action leaves mActions.
        /// </summary>
        private void OnActionStatusChangedEventHandler(object sender, EventArgs e)
        {
            var action = (GeneratePreviewWithStudioAction) sender;
            switch (action.Status)
            {
                case ActionExecutionStatus.Running:
                    RaiseActionStarted(action);
                    break;

                case ActionExecutionStatus.Cancelled:
                    action.StatusChanged -= OnActionStatusChangedEventHandler;

                    if (mHandleCanceledTasks)
                    {
                        RemoveActionFromDiskStorage(action);
                        mFinishedActionsStorage.AddAsync(action);
                    }

                    RemoveActionFromRunningActionsAsync(action);
                    break;

                case ActionExecutionStatus.Successful:
                case ActionExecutionStatus.Failed:
                    action.StatusChanged -= OnActionStatusChangedEventHandler;

                    // Only Successful and Failed raise ActionFinished, and they raise it before
                    // the action's state moves between the two storages.
                    RaiseActionFinished(action);

                    RemoveActionFromDiskStorage(action);
                    mFinishedActionsStorage.AddAsync(action);

                    RemoveActionFromRunningActionsAsync(action);
                    break;

                // Any other status is handled like an end status: the action is moved to finished
                // storage and removed, but no event is raised.
                default:
                    action.StatusChanged -= OnActionStatusChangedEventHandler;
                    RemoveActionFromDiskStorage(action);
                    mFinishedActionsStorage.AddAsync(action);
                    RemoveActionFromRunningActionsAsync(action);
                    break;
            }
        }

        private void RaiseActionsAvailable(IEnumerable<IGeneratePreviewsAction> actions)
        {
            ActionsAvailable?.Invoke(this, new SingleValueEventArgs<IEnumerable<IGeneratePreviewsAction>>(actions));
        }

        private void RaiseActionsRemoved(IEnumerable<Guid> actionGuid)
        {
            ActionsRemoved?.Invoke(this, new SingleValueEventArgs<IEnumerable<Guid>>(actionGuid));
        }

        private void RaiseActionStarted(IGeneratePreviewsAction action)
        {
            ActionStarted?.Invoke(this, new SingleValueEventArgs<IGeneratePreviewsAction>(action));
        }

        private void RaiseActionFinished(IGeneratePreviewsAction action)
        {
            ActionFinished?.Invoke(this, new SingleValueEventArgs<IGeneratePreviewsAction>(action));
        }
    }
}
