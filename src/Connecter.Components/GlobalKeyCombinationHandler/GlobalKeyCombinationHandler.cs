/*
 * Lets the user jump to a folder by copying its path and pressing Ctrl+Shift+V. Start registers
 * the key combination, and the handler reads the clipboard text. If that text names an existing
 * directory, NavigateToDirectoryAsync does one of three things: reports that the folder is already
 * selected, reports navigation and sends an ExpandAndSelectFolderMessage, or reports that the path
 * is not inside any root repository. Text that is not a directory is ignored without feedback.
 * Outcomes are shown through popup notifications built by PopupNotifications.
 */
using System;
using Connecter.Extensibility;
using Connecter.Input;
using Connecter.Messaging;
using Connecter.Model;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows.Input;
using Connecter.IO;
using Connecter.UI;
using ExpandAndSelectFolderMessage = Connecter.UI.ExpandAndSelectFolderMessage;
using sybelio.Diagnostics;
using sybelio.IO;


namespace Connecter.Components.GlobalKeyCombinationHandler
{
    [Export(typeof(IApplicationComponent))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class GlobalKeyCombinationHandler : ApplicationComponentBase
    {
        #region Fields

        private readonly IFileSystem mFileSystem;
        private readonly IKeyboardService mKeyboardService;
        private readonly IMessageMediator mMessageMediator;
        private readonly IClipboardService mClipboardService;
        private readonly ICurrentStateService mCurrentStateService;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly  IRootRepositoriesContainer mRootRepositoriescontainer;

        #endregion

        #region Constructor

        [ImportingConstructor]
        public GlobalKeyCombinationHandler(
            IFileSystem fileSystem,
            IKeyboardService keyboardService, 
            IMessageMediator messageMediator,
            IClipboardService clipboardService,
            ICurrentStateService currentStateService,
            IPopupNotificationsQueue popupNotificationsQueue,
            Connecter.Model.IRootRepositoriesContainer rootRepositoriescontainer)
        {
            mFileSystem = fileSystem;
            mKeyboardService = keyboardService;
            mMessageMediator = messageMediator;
            mClipboardService = clipboardService;
            mCurrentStateService = currentStateService;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mRootRepositoriescontainer = rootRepositoriescontainer;
        }

        #endregion

        #region Methods

        public override void Start()
        {
            // This is the only registration; until Start runs, the combination has no effect.
            mKeyboardService.RegisterHandler(Key.V, ModifierKeys.Control | ModifierKeys.Shift, OnProcessClipboardContentKeyCombinationHandler);
        }

        /// <summary>
        /// Being async void, the handler returns at the first await and nothing awaits its result.
        /// The catch below is therefore where clipboard, file system or navigation errors end up,
        /// logged rather than rethrown.
        /// </summary>
        private async void ProcessClipboardContent()
        {
            try
            {
                // ConfigureAwait(false) lets the remaining steps, including the notifications,
                // continue on a thread-pool thread rather than the caller's context.
                var text = await mClipboardService.GetTextAsync().ConfigureAwait(false);

                if (mFileSystem.IsDirectory(text))
                {
                    await NavigateToDirectoryAsync(StringUtil.ToDirectoryPath(text)).ConfigureAwait(false);
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Error while processing");
            }
        }

        private async Task NavigateToDirectoryAsync(DirectoryPath directoryPath)
        {
            // Example: copying the path of the folder already selected pushes
            // FolderAlreadySelected and sends no message. A different folder under a root pushes
            // NavigatingToFolder and then asks, through the mediator, for it to be expanded and
            // selected.
            if (mRootRepositoriescontainer.ContainsPath(directoryPath))
            {
                // The null check guards the comparison when no repository is selected; that case
                // falls through to navigation.
                if (mCurrentStateService.SelectedRepository is not null && mCurrentStateService.SelectedRepository.DirectoryPath == directoryPath)
                {
                    mPopupNotificationsQueue.PushNotification(PopupNotifications.FolderAlreadySelected(directoryPath));
                }
                else
                {
                    mPopupNotificationsQueue.PushNotification(PopupNotifications.NavigatingToFolder(directoryPath));
                    await mMessageMediator.SendMessageAsync(new ExpandAndSelectFolderMessage(directoryPath, true)).ConfigureAwait(false);
                }
            }
            else
            {
                mPopupNotificationsQueue.PushNotification(PopupNotifications.PathNotContainded());
            }
        }

        #endregion

        #region Event handling

        private void OnProcessClipboardContentKeyCombinationHandler()
        {
            ProcessClipboardContent();
        }

        #endregion
    }

    /// <summary>
    /// Builds the three notifications used above, each with a title, a detail line and the resource
    /// key of the icon geometry to show.
    /// </summary>
    public static class PopupNotifications
    {
        public static PopupNotification PathNotContainded()
        {
            return new PopupNotification("THIS FOLDER PATH IS NOT CONTAINED IN CONNECTER", "SELECT A VALID FOLDER PATH AND TRY AGAIN",
                "MessageDialogErrorIconGeometry");
        }

        public static PopupNotification NavigatingToFolder(DirectoryPath directoryPath)
        {
            return new PopupNotification($"NAVIGATING TO FOLDER {directoryPath.Name.Value}", "",
                "NonRootRepositoryIconGeometry");
        }

        public static PopupNotification FolderAlreadySelected(DirectoryPath directoryPath)
        {
            return new PopupNotification($"FOLDER {directoryPath.Name} IS ALREADY SELECTED", "",
                "NonRootRepositoryIconGeometry");
        }
    }
}
