/*
 * Resolves the item references in an isolate-view message, puts the items view into isolate mode
 * for those items, and may offer to reset filters that hide some of them. ExecuteAsync returns the
 * task of a shared TaskCompletionSource at once, while the references are resolved by ID or by
 * path on a thread-pool thread. The mode switch then runs as dispatcher work through
 * ICurrentStateService. If the switch returns true, completion waits for the view's SupplyEnded
 * event and, if the view is still filtering then, for IsFilteringItemsChanged. Each path ends with
 * the filtered-items check and setting the result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter.Components.InterUserMessaging;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.UI;
using JetBrains.Annotations;

namespace Connecter.Teamwork.Components.InterUserMessagingComponent
{
    internal class ProcessIsolateViewMessageAction
    {
        [NotNull]
        private readonly IItemsView mItemsView;

        [NotNull]
        private readonly IItemsManager mItemsManager;

        [NotNull]
        private readonly IMessageDialog mMessageDialog;

        [NotNull]
        private readonly ICurrentStateService mCurrentStateService;

        [NotNull]
        private readonly IItemsFiltersManager mItemsFiltersManager;

        [NotNull]
        private readonly IsolateViewMessage mMessage;

        /// <summary>
        /// Shared by every step. The thread-pool continuation faults it, and the dispatcher
        /// callback or one of the event handlers completes it.
        /// </summary>
        [NotNull]
        private readonly TaskCompletionSource<bool> mTaskCompletionSource;

        public ProcessIsolateViewMessageAction(
            [NotNull] IItemsView itemsView,
            [NotNull] IItemsManager itemsManager,
            [NotNull] IMessageDialog messageDialog,
            [NotNull] ICurrentStateService currentStateService,
            [NotNull] IItemsFiltersManager itemsFiltersManager,
            [NotNull] IsolateViewMessage message)
        {
            mItemsView = itemsView;
            mItemsManager = itemsManager;
            mMessageDialog = messageDialog;
            mCurrentStateService = currentStateService;
            mItemsFiltersManager = itemsFiltersManager;
            mMessage = message;
            mTaskCompletionSource = new TaskCompletionSource<bool>();
        }

        public Task ExecuteAsync()
        {
            // The call only schedules the work and is not awaited, so ExecuteAsync returns the
            // pending task straight away.
            ExecuteCoreAsync();
            return mTaskCompletionSource.Task;
        }

        private void ExecuteCoreAsync()
        {
            // Resolving the references runs on a thread-pool thread. An exception here is
            // passed to the returned task, which then faults.
            Task.Run(
                async () =>
                {
                    var items = new List<IBaseItem>();
                    foreach (IsolateViewItemReference reference in mMessage.Items)
                    {
                        // A reference of any other type adds nothing, so the resolved list can be
                        // shorter than mMessage.Items.
                        switch (reference.Type)
                        {
                            case IsolateViewItemReferenceType.ByID:
                                items.Add(await mItemsManager.GetItemByIDAsync(reference.ID.Value).ConfigureAwait(false));
                                break;
                            case IsolateViewItemReferenceType.ByPath:
                                items.Add(await mItemsManager.GetItemForAsync(reference.Path).ConfigureAwait(false));
                                break;
                        }
                    }

                    await EnterIsolateViewAsync(items).ConfigureAwait(false);
                }).ContinueWith(
                t => mTaskCompletionSource.TrySetException(t.Exception.InnerExceptions),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        private Task EnterIsolateViewAsync(List<IBaseItem> items)
        {
            return mCurrentStateService.SendWorkAsync(
                () =>
                {
                    var filePaths = items.Select(i => i.FilePath).ToArray();

                    // The handler is attached before the mode switch, so a SupplyEnded raised
                    // while EnterIsolateViewItemsMode runs is still handled.
                    mItemsView.SupplyEnded += OnItemsViewSupplyEndedEventHandler;
                    // A false return is handled here. The handler is detached, because the code
                    // does not wait for a supply in this case, and the check and completion run at
                    // once.
                    if (!mCurrentStateService.EnterIsolateViewItemsMode(filePaths))
                    {
                        mItemsView.SupplyEnded -= OnItemsViewSupplyEndedEventHandler;
                        CheckForFilteredItems();
                        mTaskCompletionSource.SetResult(true);
                    }
                },
                DispatcherPriority.Normal);
        }

        private void CheckForFilteredItems()
        {
            // The count is compared with the references in the message, not with the resolved
            // items. With 3 references and 2 visible items the user is asked. With no visible
            // items nothing is asked.
            if (mItemsView.HasVisibleItems && mItemsView.VisibleItemsCount != mMessage.Items.Length)
            {
                var options = new MessageDialogOptions
                              {
                                  ButtonOptions = MessageDialogButtonOption.YesNo,
                                  MessageType = MessageDialogType.Question,
                                  Message = "SOME ASSETS WON’T BE SHOWN DUE TO YOUR SETTINGS\n\nDo you want to reset them?"
                              };

                MessageDialogResult result = mMessageDialog.ShowDialog(options);
                // Only No skips the reset, so any other dialog result resets all filters.
                if (result == MessageDialogResult.No)
                {
                    return;
                }

                mItemsFiltersManager.ResetAllFilters();
            }
        }

        private void OnItemsViewSupplyEndedEventHandler(object sender, System.EventArgs e)
        {
            // Detached first, so the handler runs at most once per subscription.
            mItemsView.SupplyEnded -= OnItemsViewSupplyEndedEventHandler;

            try
            {
                // If the view is still filtering, the check and completion move to the
                // IsFilteringItemsChanged handler. That handler does not read the flag again.
                if (mItemsView.IsFilteringItems)
                {
                    mItemsView.IsFilteringItemsChanged += OnItemsViewIsFilteringItemsChangedEventHandler;
                }
                else
                {
                    CheckForFilteredItems();
                    mTaskCompletionSource.SetResult(true);
                }
            }
            catch (System.Exception exception)
            {
                // An exception from the dialog or the filter reset faults the returned task and
                // does not propagate to whatever raised the event.
                mTaskCompletionSource.SetException(exception);
            }
        }

        private void OnItemsViewIsFilteringItemsChangedEventHandler(object sender, System.EventArgs e)
        {
            // Detached first, so only the first change after the supply ends finishes the action.
            mItemsView.IsFilteringItemsChanged -= OnItemsViewIsFilteringItemsChangedEventHandler;
            try
            {
                CheckForFilteredItems();
                mTaskCompletionSource.SetResult(true);
            }
            catch (System.Exception exception)
            {
                mTaskCompletionSource.SetException(exception);
            }
        }
    }
}
