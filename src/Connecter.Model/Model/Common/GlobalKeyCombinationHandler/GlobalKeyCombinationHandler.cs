/*
 * Lets Ctrl+Shift+V jump to a folder whose path is on the clipboard. Start registers the key
 * combination, and the handler reads the clipboard text on the dispatcher. If the text names an
 * existing directory, it checks whether one of the root repositories contains it. A contained
 * folder that is already selected only produces a notification; otherwise a navigating
 * notification is pushed and an ExpandAndSelectFolderMessage is sent through the mediator. Paths
 * outside the repositories produce an error notification, and text that is not a directory is
 * ignored without notice.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using Connecter.Extensibility;
using Connecter.Messaging;
using Connecter.Services;
using Connecter.Input;
using sybelio.Diagnostics;
using sybelio.IO;
using Connecter.IO;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace Connecter.Model.Model.Common.GlobalKeyCombinationHandler
{
    /// <summary>
    /// NonShared makes MEF create a separate instance for each import.
    /// </summary>
    [Export(typeof(IApplicationComponent))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class GlobalKeyCombinationHandler : ApplicationComponentBase
    {
        private readonly IFileSystem mFileSystem;
        private readonly IKeyboardService mKeyboardService;
        private readonly IMessageMediator mMessageMediator;
        private readonly IDispatcherService mDispatcherService;
        private readonly ICurrentStateService mCurrentStateService;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly IRootRepositoriesContainer mRootRepositoriescontainer;

        [ImportingConstructor]
        public GlobalKeyCombinationHandler(
            IFileSystem fileSystem,
            IKeyboardService keyboardService,
            IMessageMediator messageMediator,
            IDispatcherService dispatcherService,
            ICurrentStateService currentStateService,
            IPopupNotificationsQueue popupNotificationsQueue,
            IRootRepositoriesContainer rootRepositoriescontainer)
        {
            mFileSystem = fileSystem;
            mKeyboardService = keyboardService;
            mMessageMediator = messageMediator;
            mDispatcherService = dispatcherService;
            mCurrentStateService = currentStateService;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mRootRepositoriescontainer = rootRepositoriescontainer;
        }

        public override void Start()
        {
            mKeyboardService.RegisterHandler(Key.V, ModifierKeys.Control | ModifierKeys.Shift, OnProcessClipboardContentKeyCombinationHandler);
        }

        /// <summary>
        /// An async void method's exceptions cannot be observed by its caller, so every failure is
        /// caught and logged here.
        /// </summary>
        private async void ProcessClipboardContent()
        {
            try
            {
                // The clipboard is read on the dispatcher because WPF clipboard access needs an
                // STA thread. ConfigureAwait(false) lets the rest of the method continue off that
                // thread.
                var clipboardContent = await mDispatcherService.SendWorkAsync(() => Clipboard.GetText()).ConfigureAwait(false);

                if (mFileSystem.IsDirectory(clipboardContent))
                    await NavigateToDirectoryAsync(clipboardContent.ToDirectoryPath()).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while processing");
            }
        }

        private async Task NavigateToDirectoryAsync(DirectoryPath directoryPath)
        {
            if (mRootRepositoriescontainer.ContainsPath(directoryPath))
            {
                // Checking the current selection first means the navigation message is not sent
                // again for the folder already selected.
                if (mCurrentStateService.SelectedRepository != null && mCurrentStateService.SelectedRepository.DirectoryPath == directoryPath)
                {
                    mPopupNotificationsQueue.PushNotification(PopupNotifications.FolderAlreadySelected(directoryPath));
                    return;
                }                    

                mPopupNotificationsQueue.PushNotification(PopupNotifications.NavigatingToFolder(directoryPath));
                await mMessageMediator.SendMessageAsync(new ExpandAndSelectFolderMessage(directoryPath)).ConfigureAwait(false);
            }
            else
            {
                mPopupNotificationsQueue.PushNotification(PopupNotifications.PathNotContainded());
            }
        }

        /// <summary>
        /// Starts the processing without waiting for it, so the key handler returns at once.
        /// </summary>
        private void OnProcessClipboardContentKeyCombinationHandler()
        {
            ProcessClipboardContent();
        }
    }

    /// <summary>
    /// Provides a set if <see cref="IPopupNotification"/> implementations the component can use to notify the user.
    /// </summary>
    public static class PopupNotifications
    {
        /// <summary>
        /// Takes no path, so the same fixed text appears for any rejected path.
        /// </summary>
        public static PopupNotification PathNotContainded()
        {
            return new PopupNotification(
                "THIS FOLDER PATH IS NOT CONTAINED IN CONNECTER",
                "Select a valid folder path and try again",
                "MessageDialogErrorIconGeometry");
        }

        /// <summary>
        /// The title shows only the folder's Name, so C:\Projects\Assets appears as NAVIGATING TO
        /// FOLDER Assets.
        /// </summary>
        public static PopupNotification NavigatingToFolder(DirectoryPath directoryPath)
        {
            return new PopupNotification(
                $"NAVIGATING TO FOLDER {directoryPath.Name.Value}",
                "",
                "NonRootRepositoryIconGeometry");
        }

        public static PopupNotification FolderAlreadySelected(DirectoryPath directoryPath)
        {
            return new PopupNotification(
                $"FOLDER {directoryPath.Name} IS ALREADY SELECTED",
                "",
                "NonRootRepositoryIconGeometry");
        }
    }
}
