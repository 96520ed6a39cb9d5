/*
 * Lets the user press Ctrl+Shift+V to jump to a folder whose path is on the clipboard. Start
 * registers the key combination. The handler reads the clipboard text through the dispatcher
 * service, and if the text names a directory, NavigateToDirectoryAsync checks it against the root
 * repositories and the current selection. Depending on that check it queues a popup notification,
 * and when navigation is needed it also sends an ExpandAndSelectFolderMessage. PopupNotifications
 * builds the three notifications used.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using sybelio.IO;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel.Composition;
using Connecter.IO;
using Connecter.Input;
using Connecter.Messaging;
using Connecter.Services;
using Connecter.Extensibility;

namespace Connecter.Components.GlobalKeyCombinationHandler
{
    [Export(typeof(IApplicationComponent))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class GlobalKeyCombinationHandler : ApplicationComponentBase
    { 
        private readonly IFileSystem mFileSystem;
        private readonly IKeyboardService mKeyboardService;
        private readonly IMessageMediator mMessageMediator;
        private readonly IDispatcherService mDispatcherService;
        private readonly Model.ICurrentStateService mCurrentStateService;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly Model.IRootRepositoriesContainer mRootRepositoriescontainer;

        [ImportingConstructor]
        public GlobalKeyCombinationHandler(IFileSystem fileSystem,
                                            IKeyboardService keyboardService,
                                            IMessageMediator messageMediator,
                                            IDispatcherService dispatcherService,
                                            Model.ICurrentStateService currentStateService,
                                            IPopupNotificationsQueue popupNotificationsQueue, 
                                            Model.IRootRepositoriesContainer rootRepositoriescontainer)
        {

            this.mFileSystem = fileSystem;
            this.mKeyboardService = keyboardService;
            this.mMessageMediator = messageMediator;
            this.mDispatcherService = dispatcherService;
            this.mCurrentStateService = currentStateService;
            this.mPopupNotificationsQueue = popupNotificationsQueue;
            this.mRootRepositoriescontainer = rootRepositoriescontainer;
        }
        public override void Start()
        {
            this.mKeyboardService.RegisterHandler(Key.V, ModifierKeys.Control | ModifierKeys.Shift, OnProcessClipboardContentKeyCombinationHandler);
        }

        /// <summary>
        /// Declared async void, so nothing awaits it. The catch around the whole body keeps a
        /// clipboard or navigation failure from propagating out of the method, and it only logs the
        /// exception.
        /// </summary>
        private async void ProcessClipboardContent()
        {
            try
            {
                // WPF's Clipboard must be used on an STA thread, so the read is sent to the
                // dispatcher. ConfigureAwait(false) lets the rest of the method continue off that
                // thread.
                string path = await this.mDispatcherService.SendWorkAsync(() => Clipboard.GetText(), DispatcherPriority.Normal).ConfigureAwait(false);

                // When IsDirectory is false nothing further happens and no notification is shown.
                if (this.mFileSystem.IsDirectory(path))
                {
                    await this.NavigateToDirectoryAsync(path.ToDirectoryPath()).ConfigureAwait(false);
                } 
            }
            catch (Exception ex)
            {
                sybelio.Diagnostics.Log.Error(ex, "Error while processing");
            }
        }

        private async Task NavigateToDirectoryAsync(DirectoryPath directoryPath)
        {
            // There are three outcomes. A path outside every root gets PathNotContainded. The path
            // of the currently selected repository gets FolderAlreadySelected. Any other contained
            // path shows NavigatingToFolder and then sends the navigation message.
            if (this.mRootRepositoriescontainer.ContainsPath(directoryPath))
            {
                // The null check comes first because there may be no selected repository, and
                // reading DirectoryPath from null would throw.
                if (this.mCurrentStateService.SelectedRepository != null 
                        && this.mCurrentStateService.SelectedRepository.DirectoryPath == directoryPath)
                {
                    this.mPopupNotificationsQueue.PushNotification(PopupNotifications.FolderAlreadySelected(directoryPath)); 
                }
                else
                {
                    this.mPopupNotificationsQueue.PushNotification(PopupNotifications.NavigatingToFolder(directoryPath)); 
                    // The notification is pushed before the message is awaited, so it appears even
                    // if sending fails. In that case ProcessClipboardContent only logs the
                    // failure.
                    await this.mMessageMediator.SendMessageAsync(new ExpandAndSelectFolderMessage(directoryPath)).ConfigureAwait(false);
                }
            }
            else
            { 
                this.mPopupNotificationsQueue.PushNotification(PopupNotifications.PathNotContainded()); 
            }
        }

        private void OnProcessClipboardContentKeyCombinationHandler()
        {
            this.ProcessClipboardContent(); 
        } 
    }

    /// <summary>
    /// Factory methods for the notifications. Each passes a title, a detail line (empty for both
    /// folder cases) and an icon geometry name.
    /// </summary>
    public static class PopupNotifications
    {
        public static PopupNotification PathNotContainded()
        {
            return  new PopupNotification("THIS FOLDER PATH IS NOT CONTAINED IN CONNECTER",
                                                                "Select a valid folder path and try again",
                                                                "MessageDialogErrorIconGeometry"); 
        }

        public static PopupNotification NavigatingToFolder(DirectoryPath directoryPath)
        { 
            return new PopupNotification($"NAVIGATING TO FOLDER {directoryPath.Name.Value}",
                                                "",
                                                "NonRootRepositoryIconGeometry"); 
        }

        public static PopupNotification FolderAlreadySelected(DirectoryPath directoryPath)
        {
            return new PopupNotification($"FOLDER {directoryPath.Name} IS ALREADY SELECTED",
                                                    "",
                                                    "NonRootRepositoryIconGeometry");
        }
    }
}
