/*
 * Runs item actions on a thread-pool task, but only after every active execution policy has
 * approved every target item. The policies come from MEF `[ImportMany]` at construction, plus any
 * registered later. They are held in an immutable array that register and unregister replace
 * wholesale. The async register and unregister variants hand that change to the dispatcher service
 * instead of applying it on the calling thread. If a policy rejects an item, the action's own
 * `ExecuteAsync` is never called. Failures raised by the action itself are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio;
using sybelio.Diagnostics;

namespace Connecter.Model.Items
{
    [Export(typeof(IItemsActionExecutionManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ItemsActionExecutionManager: IItemsActionExecutionManager
    {
        private readonly IDispatcherService mDispatcherService;
        /// <summary>
        /// Each register or unregister assigns a new array rather than mutating this one, so a
        /// check already enumerating it keeps the snapshot it started with.
        /// </summary>
        private ImmutableArray<IItemsActionExecutionPolicy> mExecutionPolicies;

        #region CONSTRUCTORS
        [ImportingConstructor]
        public ItemsActionExecutionManager(IDispatcherService dispatcherService,
            [ImportMany] IEnumerable<IItemsActionExecutionPolicy> executionPolicies)
        {
            mDispatcherService = dispatcherService;
            mExecutionPolicies = executionPolicies.ToImmutableArray();
        }
        #endregion

        #region METHODS
        public Task ExecuteActionAsync(IItemsAction action)
        {
            // Wrapping in `Task.Run` means a policy rejection surfaces as a faulted task, not as a
            // synchronous throw from this method.
            return Task.Run(async () =>
            {
                // The check sits outside the try, so policy rejections are not logged here; only
                // failures from the action itself reach `Log.Error`.
                CheckCanExecuteActionOn(action.TargetItems, action.Permissions);

                try
                {
                    await action.ExecuteAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while executing items action {0}", action.GetType().Name);
                    // Bare `throw` keeps the original stack trace for whoever awaits the task.
                    throw;
                }
            });
        }

        public Task<TResult> ExecuteActionAsync<TResult>(IItemsAction<TResult> action)
        {
            return Task.Run(async () =>
            {
                CheckCanExecuteActionOn(action.TargetItems, action.Permissions);
                try
                {
                    // Same flow as the non-generic overload, except the action's result becomes
                    // the task's result.
                    return await action.ExecuteAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while executing items action {0}", action.GetType().Name);
                    throw;
                }
            });
        }

        public void RegisterPolicy(IItemsActionExecutionPolicy policy)
        {
            // Adding the same policy twice keeps both entries, so that policy is consulted twice
            // per item.
            mExecutionPolicies = mExecutionPolicies.Add(policy);
        }

        public void UnregisterPolicy(IItemsActionExecutionPolicy policy)
        {
            // `ImmutableArray.Remove` drops only the first matching entry and returns the array
            // unchanged when the policy is absent.
            mExecutionPolicies = mExecutionPolicies.Remove(policy);
        }

        public Task RegisterPolicyAsync(IItemsActionExecutionPolicy policy)
        {
            // Registration is queued through the dispatcher service at Normal priority, and that
            // service's task is returned to the caller.
            return mDispatcherService.SendWorkAsync(() => RegisterPolicy(policy), DispatcherPriority.Normal);
        }

        public Task UnregisterPolicyAsync(IItemsActionExecutionPolicy policy)
        {
            return mDispatcherService.SendWorkAsync(() => UnregisterPolicy(policy), DispatcherPriority.Normal);
        }
        #endregion

        #region PRIVATE METHODS
        private void CheckCanExecuteActionOn(IEnumerable<IBaseItem> targetItems, string permissions)
        {
            if (mExecutionPolicies.Length == 0) return;

            // `IsActive` is read once per check, so a policy toggling mid-check does not change
            // which policies this check uses.
            var activePolicies = mExecutionPolicies.Where(p => p.IsActive).ToArray();

            if (!activePolicies.Any())
                return;

            // An empty item sequence passes. Otherwise items form the outer loop, so with 3 items
            // and 2 active policies up to 6 calls are made, stopping at the first `CannotExecute`.
            foreach (var item in targetItems)
            {
                foreach (var policy in activePolicies)
                {
                    var canExecuteActionResult = policy.CanExecuteActionOn(item, permissions);

                    if (canExecuteActionResult.Status == CanExecutionActionOnItemStatus.CannotExecute)
                    {
                        // A policy-supplied message becomes a `UserException`; without one, a
                        // generic `InvalidOperationException` naming the item is thrown.
                        if (StringUtil.IsNotNullOrEmpty(canExecuteActionResult.ErrorMessage))
                        {
                            throw new UserException(canExecuteActionResult.ErrorMessage);
                        }

                        throw new InvalidOperationException($"Actions on item {item} cannot be performed");
                    }
                }
            }
        }
        #endregion
    }
}
