/*
 * Handles a select-repository message. The repositories manager must report the path as contained
 * and the directory must exist on disk; then the repository becomes the current selection unless
 * it already is. Each outcome is reported through a popup notification. The read and the write of
 * the selected repository both run as dispatcher work through ICurrentStateService.SendWorkAsync
 * at Normal priority. The lookups in between continue with ConfigureAwait(false).
 */
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio.IO;
using JetBrains.Annotations;

namespace Connecter.Teamwork.Components.InterUserMessagingComponent
{
    using Connecter.Components.InterUserMessaging;

    internal class ProcessSelectRepositoryMessageAction
    {
        [NotNull]
        private readonly IFileSystem mFileSystem;

        [NotNull]
        private readonly ICurrentStateService mCurrentStateService;

        [NotNull]
        private readonly IRepositoriesManager mRepositoriesManager;

        [NotNull]
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;

        [NotNull]
        private readonly SelectRepositoryMessage mMessage;

        public ProcessSelectRepositoryMessageAction(
            [NotNull] IFileSystem fileSystem,
            [NotNull] ICurrentStateService currentStateService,
            [NotNull] IRepositoriesManager repositoriesManager,
            [NotNull] IPopupNotificationsQueue popupNotificationsQueue,
            [NotNull] SelectRepositoryMessage message)
        {
            mFileSystem = fileSystem;
            mCurrentStateService = currentStateService;
            mRepositoriesManager = repositoriesManager;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mMessage = message;
        }

        public async Task ExecuteAsync()
        {
            // The manager decides containment. A path that is not contained gets only the
            // PathNotContainded notification, with no file system check.
            PathInfo pathInfo = await mRepositoriesManager.GetPathInfoAsync(mMessage.RepositoryFullPath)
                .ConfigureAwait(false);
            if (pathInfo.IsContained)
            {
                DirectoryPath repositoryPath = mMessage.RepositoryFullPath;
                // The disk check runs only for contained paths. A missing directory gets
                // RepositoryMissingInFS and no selection is made.
                if (mFileSystem.DirectoryExists(repositoryPath))
                {
                    await SelectRepositoryASync(repositoryPath).ConfigureAwait(false);
                }

                else
                {
                    mPopupNotificationsQueue.PushNotification(
                        InterUserMessagingNotifications.RepositoryMissingInFS());
                }
            }

            else
            {
                mPopupNotificationsQueue.PushNotification(
                    InterUserMessagingNotifications.PathNotContainded());
            }
        }

        private Task<bool> IsRepositoryAlreadySelectedAsync(DirectoryPath repositoryPath)
        {
            // Runs on the dispatcher so it reads the state there. With no selected repository the
            // result is false, and otherwise it depends on how DirectoryPath defines ==.
            return mCurrentStateService.SendWorkAsync(
                s => s.SelectedRepository != null && s.SelectedRepository.DirectoryPath == repositoryPath,
                DispatcherPriority.Normal);
        }

        private async Task SelectRepositoryASync(DirectoryPath repositoryPath)
        {
            bool isRepositoryAlreadySelected = await IsRepositoryAlreadySelectedAsync(repositoryPath)
                .ConfigureAwait(false);
            if (isRepositoryAlreadySelected)
            {
                mPopupNotificationsQueue.PushNotification(
                    InterUserMessagingNotifications.FolderAlreadySelected(repositoryPath));
            }
            else
            {
                // This notification is pushed before the repository is fetched and assigned, so it
                // is already queued even if those later awaits throw.
                mPopupNotificationsQueue.PushNotification(
                    InterUserMessagingNotifications.NavigatingToFolder(repositoryPath));

                IRepository repository = await mRepositoriesManager.GetRepositoryAsync(repositoryPath)
                    .ConfigureAwait(false);
                // The assignment is a separate dispatcher call from the check in
                // IsRepositoryAlreadySelectedAsync, and the repository fetch runs between the two.
                await mCurrentStateService.SendWorkAsync(
                        s => { s.SelectedRepository = repository; },
                        DispatcherPriority.Normal)
                    .ConfigureAwait(false);
            }
        }
    }
}
