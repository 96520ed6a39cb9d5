/*
 * Wires keyboard shortcuts and a message bus handler to the inter-user messaging manager. Nothing
 * is hooked up until Start runs. Start subscribes to ProcessInterUserMessage and registers two
 * shortcuts: Ctrl+Shift+C copies a path message for the current repository or item selection, and
 * Ctrl+Shift+V processes a message read from the clipboard. Both directions go through the same
 * InterUserMessagingManager, which also receives the popup to show after a copy. Each entry point
 * is async void and catches and logs its own exceptions, and the two processing entry points also
 * show a generic popup.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows.Input;
using Connecter.Components.InterUserMessaging;
using Connecter.Extensibility;
using Connecter.Input;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio.Diagnostics;

namespace Connecter.Teamwork.Components.InterUserMessagingComponent
{
    [Export(typeof (IApplicationComponent))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class InterUserMessagingComponent : ApplicationComponentBase
    {
        private readonly IItemsSelection mItemsSelection;

        private readonly IKeyboardService mKeyboardService;

        private readonly ICurrentStateService mCurrentStateService;

        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;

        private readonly InterUserMessagingManager mInterUserMessagingManager;

        [ImportingConstructor]
        public InterUserMessagingComponent(IItemsSelection itemsSelection,
                                           IKeyboardService keyboardService,
                                           ICurrentStateService currentStateService,
                                           IPopupNotificationsQueue popupNotificationsQueue,
                                           InterUserMessagingManager interUserMessagingManager)
        {
            mItemsSelection = itemsSelection;
            mKeyboardService = keyboardService;
            mCurrentStateService = currentStateService;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mInterUserMessagingManager = interUserMessagingManager;
        }

        public override void Start()
        {
            // Lets other parts post a message object or message text for processing without going
            // through the clipboard.
            MessageBus.RegistedMessageHandler<ProcessInterUserMessage>(OnProcessInterUserMessageHandler);
            mKeyboardService.RegisterHandler(Key.C,
                                             ModifierKeys.Control | ModifierKeys.Shift,
                                             OnGenerateMessageKeyCombinationHandler);
            mKeyboardService.RegisterHandler(Key.V,
                                             ModifierKeys.Control | ModifierKeys.Shift,
                                             OnProcessMessageFromClipboardKeyCombinationHandler);
        }

        /// <summary>
        /// Chooses one source in a fixed order: first the selected repository, then a refusal if
        /// stacks are selected, then the selected items; with none of these it does nothing. For
        /// example, with a repository selected, items selected and the mouse elsewhere, the
        /// repository check fails and the items are copied, unless stacks are also selected.
        /// </summary>
        private async void GenerateMessage()
        {
            try
            {
                if (ShouldGenerateMessageFromSelectedRepository())
                {
                    // The return stops a repository copy from also copying the items.
                    await GenerateMessageFromSelectedRepositoryAsync().ConfigureAwait(false);
                    return;
                }

                // Stacks block the whole copy rather than being skipped, so a mixed selection
                // produces only the notification.
                if (mItemsSelection.HasSelectedStacks)
                {
                    NotifyForStacksInSelection();

                    return;
                }

                if (mItemsSelection.HasSelectedItems)
                    await GenerateMessageFromSelectedItemsAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while generating messages");
            }
        }

        private void NotifyForStacksInSelection()
        {
            mPopupNotificationsQueue.PushNotification(InterUserMessagingNotifications.ConnecterPathNotSupportedForStacks());
        }

        private bool ShouldGenerateMessageFromSelectedRepository()
        {
            // The repository wins when the pointer is over the repositories panel, even if items
            // are selected, or when no items are selected at all; without a selected repository it
            // is never chosen.
            return mCurrentStateService.SelectedRepository != null
                   && (UIState.Instance.IsMouseOverRepositoriesPanel || !mItemsSelection.HasSelectedItems);
        }

        private async Task GenerateMessageFromSelectedItemsAsync()
        {
            var items = mItemsSelection.GetSelectedItems();

            await mInterUserMessagingManager.CopyMessageToClipboardAsync(IsolateViewMessage.FromItems(items),
                                                                         InterUserMessagingNotifications
                                                                             .ConnecterPathCopiedToClipboard())
                                            .ConfigureAwait(false);
        }

        private async Task GenerateMessageFromSelectedRepositoryAsync()
        {
            await
                mInterUserMessagingManager.CopyMessageToClipboardAsync(
                    SelectRepositoryMessage.Create(mCurrentStateService.SelectedRepository),
                    InterUserMessagingNotifications.ConnecterRepositoryPathCopiedToClipboard())
                                          .ConfigureAwait(false);
        }

        /// <summary>
        /// GenerateMessage is async void and logs its own failures, including those after its
        /// first await.
        /// </summary>
        private void OnGenerateMessageKeyCombinationHandler()
        {
            try
            {
                GenerateMessage();
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while generating messages");
            }
        }

        private async void OnProcessMessageFromClipboardKeyCombinationHandler()
        {
            try
            {
                await mInterUserMessagingManager.ProcessMessageFromClipboardAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Unlike the copy path, a failure here also shows a generic popup before logging.
                mPopupNotificationsQueue.PushNotification("Sorry... something went wrong");
                Log.Error(e, "Error while trying to process inter user app message");
            }
        }

        private async void OnProcessInterUserMessageHandler(ProcessInterUserMessage message)
        {
            try
            {
                // A ready Message object takes precedence over MessageText; if Message is null and
                // the text is null or empty, the call does nothing.
                if (message.Message != null)
                {
                    await mInterUserMessagingManager.ProcessMessageAsync(message.Message).ConfigureAwait(false);
                    return;
                }

                if (StringUtil.IsNotNullOrEmpty(message.MessageText))
                    await mInterUserMessagingManager.ProcessMessageAsync(message.MessageText).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                mPopupNotificationsQueue.PushNotification("Sorry... something went wrong");
                Log.Error(e, "Error while trying to process inter user app message");
            }
        }
    }
}
