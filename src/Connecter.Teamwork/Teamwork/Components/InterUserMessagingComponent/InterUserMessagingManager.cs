using Connecter.Components.InterUserMessaging;
using Connecter.Model;
using Connecter.Services;
using Connecter.UI;
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.InterUserMessagingComponent
{
    /// <summary>
    /// Shared creation policy gives one instance per composition container, so every importer uses
    /// the same handler table.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(InterUserMessagingManager))]
    class InterUserMessagingManager
    {
        // Fields
        private readonly IItemsView mItemsView;
        private readonly IFileSystem mFileSystem;
        private readonly IItemsManager mItemsManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly IClipboardService mClipboardService;
        private readonly IRepositoriesManager mRepositoriesManager;
        private readonly ICurrentStateService mCurrentStateService;
        private readonly IItemsFiltersManager mItemsFiltersManager;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;

        // Message handling
        private readonly Dictionary<Type, Delegate> mMessageTypeHandlerDictionary;

        // Constructor
        [ImportingConstructor]
        public InterUserMessagingManager(IItemsView itemsView, IFileSystem fileSystem, IItemsManager itemsManager, IMessageDialog messageDialog,
            IClipboardService clipboardService, IRepositoriesManager repositoriesManager, ICurrentStateService currentStateService, IItemsFiltersManager itemsFiltersManager,
            IPopupNotificationsQueue popupNotificationsQueue)
        {
            mItemsView = itemsView;
            mFileSystem = fileSystem;
            mItemsManager = itemsManager;
            mMessageDialog = messageDialog;
            mRepositoriesManager = repositoriesManager;
            mClipboardService = clipboardService;
            mCurrentStateService = currentStateService;
            mItemsFiltersManager = itemsFiltersManager;
            mPopupNotificationsQueue = popupNotificationsQueue;

            // Register message handlers
            mMessageTypeHandlerDictionary = new Dictionary<Type, Delegate>()
            {
                { typeof(IsolateViewMessage), new Func<IsolateViewMessage, Task>(HandleProcessIsolateViewMessageAsync) },
                { typeof(SelectRepositoryMessage), new Func<SelectRepositoryMessage, Task>(HandleSelectRepositoryMessageAsync) },
            };
        }

        // Interface
        public Task CopyMessageToClipboardAsync(object message, PopupNotification popupNotification)
        {
            // This is always done in response to a UI event so always run this in the background
            return Task.Run(async () =>
            {
                // Send the message as text
                string message_text = await InterUserMessageSerializer.SerializeAsync(message).ConfigureAwait(false);
                await mClipboardService.CopyStringToClipboardAsync(message_text).ConfigureAwait(false);

                // Notify user
                mPopupNotificationsQueue.PushNotification(popupNotification);
            });
        }

        /// <summary>
        /// Nothing happens and no notification is shown when the clipboard holds a file drop list;
        /// only text is treated as a possible message.
        /// </summary>
        public async Task ProcessMessageFromClipboardAsync()
        {
            // If the clipboard contains a file drop list then ignore it
            bool contains_files_drop_list = await mClipboardService.ContainsFilesDropListAsync().ConfigureAwait(false);

            if (contains_files_drop_list == false)
            {
                // Get the text and deserialize it
                string message_text = await mClipboardService.GetTextAsync().ConfigureAwait(false);

                // If the message text is empty then it won't deserialize so skip processing
                if (InterUserMessageSerializer.CanDeserialize(message_text) == true)
                {
                    await ProcessMessageAsync(message_text).ConfigureAwait(false);
                }
                else
                {
                    // Clipboard text that cannot be deserialized, including empty text, shows the
                    // invalid-path notification without logging, unlike the failure branch in
                    // ProcessMessageAsync.
                    mPopupNotificationsQueue.PushNotification(InterUserMessagingNotifications.InvalidConnecterPath());
                }
            }
        }

        public async Task ProcessMessageAsync(string messageText)
        {
            // Failures come back in the result rather than as a thrown exception, so this call
            // does not need its own try block.
            DeserializeInterUserMessageResult deserialize_result = await InterUserMessageSerializer.DeserializeAsync(messageText).ConfigureAwait(false);

            // Determine whether the message is a message that we can act on
            if (deserialize_result.IsSuccessful == true)
            {
                // Execute message handler (if one exists)
                Delegate message_handler = null;

                IInterUserAppMessage app_message = deserialize_result.Message;
                // The lookup uses the exact runtime type, so a subclass of a registered message
                // type finds no handler. Unregistered types are ignored silently, with no
                // notification and no published event.
                if (mMessageTypeHandlerDictionary.TryGetValue(app_message.GetType(), out message_handler) == true)
                {
                    // DynamicInvoke returns the handler's Task, which is awaited here. The processed
                    // event below is therefore published only after the action finishes, and
                    // faults from the action reach this method.
                    await ((Task)message_handler.DynamicInvoke(app_message)).ConfigureAwait(false);

                    // Publish that we have processed an inter user message
                    MessageBus.PublishEventAsync(new InterUserMessageProcessed(app_message));
                }
            }
            else
            {
                // Logging and the invalid-path notification happen only when deserialization
                // fails; a valid message with no handler reaches neither.
                Log.Error(deserialize_result.Exception, "Error while deserializing message");
                mPopupNotificationsQueue.PushNotification(InterUserMessagingNotifications.InvalidConnecterPath());
            }
        }

        /// <summary>
        /// The handler is called on a thread-pool thread. An exception thrown synchronously by the
        /// handler arrives wrapped in a TargetInvocationException and faults the returned Task.
        /// </summary>
        public Task ProcessMessageAsync(IInterUserAppMessage message)
        {
            // Always run this in the background
            return Task.Run(async () =>
            {
                // Execute message handler (if one exists)
                Delegate message_handler = null;

                if (mMessageTypeHandlerDictionary.TryGetValue(message.GetType(), out message_handler) == true)
                {
                    // As in the string overload, the handler's Task is awaited, so the
                    // returned Task completes only after the action does.
                    await ((Task)message_handler.DynamicInvoke(message)).ConfigureAwait(false);

                    // Publish that we have processed an inter user message
                    MessageBus.PublishEventAsync(new InterUserMessageProcessed(message));
                }
            });
        }

        // Inter User Event Handling
        private async Task HandleProcessIsolateViewMessageAsync(IsolateViewMessage message)
        {
            // A new action object is built for every message, so no state carries over between
            // messages.
            ProcessIsolateViewMessageAction isolate_action = new ProcessIsolateViewMessageAction(mItemsView, mItemsManager, mMessageDialog, mCurrentStateService, mItemsFiltersManager, message);
            await isolate_action.ExecuteAsync().ConfigureAwait(false);
        }

        private async Task HandleSelectRepositoryMessageAsync(SelectRepositoryMessage message)
        {
            ProcessSelectRepositoryMessageAction isolate_action = new ProcessSelectRepositoryMessageAction(mFileSystem, mCurrentStateService, mRepositoriesManager, mPopupNotificationsQueue, message);
            await isolate_action.ExecuteAsync().ConfigureAwait(false);
        }
    }
}
