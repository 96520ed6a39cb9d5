/*
 * Runs a preview-matching job over a set of repository paths as a stoppable background process and
 * reports its progress to the user. ExecuteAsync creates a progress object whose callback updates
 * two counters and refreshes the reporter's message. It then registers the reporter, runs the
 * matcher, and raises notifications and message-bus events around the run. Stopping the process
 * cancels through that same progress object. The counters and the reporter message are shared by
 * the match callback, the progress text and the finish notification.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Components.AutoAssignPreviews;
using Connecter.Extensibility;
using Connecter.Services;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.AutoAssignPreviews_v2
{
    internal class AutoAssignPreviewsAction
    {
        private readonly IMessageDialog mMessageDialog;
        private readonly IItemPreviewsMatcher mItemPreviewsMatcher;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly IBackgroundProcessesManager mBackgroundProcessesManager;

        /// <summary>
        /// Inputs are fixed at construction; ToolName appears in the reporter, the failure
        /// notification and the finish notification.
        /// </summary>
        private readonly AutoAssignPreviewsActionParams mParams;
        private readonly BackgroundProcessReporter mBackgroundProcessReporter;

        /// <summary>
        /// Null until ExecuteAsync creates it, and StopAction does nothing while it is null.
        /// </summary>
        private Connecter.Components.AutoAssignPreviews.PreviewsMatchProgress mMatchProgress;

        /// <summary>
        /// Incremented once per match callback, while mMatchedImagesCount adds that match's image
        /// paths. For example, callbacks with 3 and 0 images give 2 processed assets and 3 assigned
        /// previews.
        /// </summary>
        private int mProcessedItemsCount;
        private int mMatchedImagesCount;


        public AutoAssignPreviewsAction(
            IMessageDialog messageDialog,
            IItemPreviewsMatcher itemPreviewsMatcher,
            IPopupNotificationsQueue popupNotificationsQueue,
            IBackgroundProcessesManager backgroundProcessesManager,
            AutoAssignPreviewsActionParams prms)
        {
            mMessageDialog = messageDialog;
            mItemPreviewsMatcher = itemPreviewsMatcher;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mBackgroundProcessesManager = backgroundProcessesManager;

            mParams = prms;
            // The reporter cannot be started from outside, only stopped, and stopping goes to
            // StopAction.
            mBackgroundProcessReporter = new BackgroundProcessReporter(
                mParams.ToolName, "Assignes previews to assets",
                BackgroundProcessStartupType.Automatic,
                canStart: false, canStop: true,
                stopAction: StopAction);
        }
                

        /// <summary>
        /// Executes action asynchronously
        /// </summary>
        /// <returns></returns>
        public async Task ExecuteAsync()
        {
            // Sets the message before any match arrives, so it reads "Previews assigned: 0,
            // Processed assets: 0" from the start.
            mBackgroundProcessReporter.Message = BuildProgressText();
            // The callback updates the counters before rebuilding the message, so the text always
            // includes the latest match.
            mMatchProgress = new Connecter.Components.AutoAssignPreviews.PreviewsMatchProgress(e =>
            {
                OnMatch(e);
                mBackgroundProcessReporter.Message = BuildProgressText();
            });

            // Cancellation takes its own path. Any other failure is logged and shown as an error
            // notification. Whichever path runs, the finally block unregisters the process and
            // publishes the finished event.
            try
            {
                OnExecutionStarted();
                await MatchPreviewsAsync().ConfigureAwait(false);
                OnFinishedSuccessfully();
            }
            catch (OperationCanceledException)
            {
                OnCanceled();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while running auto-assign previews");
                mPopupNotificationsQueue.PushErrorNotification(string.Format("{0} tool failed", mParams.ToolName));
            }
            finally
            {
                OnExeutionFinished();
            }
        }


        private async Task MatchPreviewsAsync()
        {
            // The overload is picked by the runtime type of Settings. Anything that is not a _v2
            // setting is cast to IItemPreviewsMatchSettings, and a failed cast surfaces in
            // ExecuteAsync as a tool failure.
            if (mParams.Settings is IItemPreviewsMatchSettings_v2)
                await mItemPreviewsMatcher.MatchPreviewsAsync_v2(mParams.RepositoryPaths,
                    (IItemPreviewsMatchSettings_v2)mParams.Settings, mMatchProgress)
                    .ConfigureAwait(false);
            else
                await mItemPreviewsMatcher.MatchPreviewsAsync(mParams.RepositoryPaths,
                    (IItemPreviewsMatchSettings)mParams.Settings, mMatchProgress)
                    .ConfigureAwait(false);
        }

        private void OnExecutionStarted()
        {
            mBackgroundProcessReporter.Status = BackgroundProcessStatus.Running;

            // The status is set to Running before registration, so the manager first sees the
            // process as running.
            mBackgroundProcessesManager.RegisterProcess(mBackgroundProcessReporter);

            mPopupNotificationsQueue.PushNotification("Assets are being processed now.", "Previews will be authomatically assigned following the matching pttern.");

            // Publishes the run's cancellation token source so listeners on the message bus can
            // act on the same run.
            MessageBus.PublishEvent(new AutoAssignPreviewsActionStarted(mMatchProgress.CancellationTokenSource));
        }

        private void OnFinishedSuccessfully()
        {
            mBackgroundProcessReporter.Status = BackgroundProcessStatus.Finished;

            PushFinishedNotification();
        }

        private void OnCanceled()
        {
            // Cancelled runs end with Finished, as completed runs do: the process statuses have no
            // separate done-successfully state.
            mBackgroundProcessReporter.Status = BackgroundProcessStatus.Finished;

            PushFinishedNotification();
        }

        private void OnExeutionFinished()
        {
            // Setting Finished here also covers the error path, which otherwise leaves the status
            // at Running.
            mBackgroundProcessReporter.Status = BackgroundProcessStatus.Finished;

            mBackgroundProcessesManager.UnregisterProcess(mBackgroundProcessReporter);

            MessageBus.PublishEvent(new AutoAssignPreviewsActionFinished());
        }

        private void OnMatch(IItemsPreviewsMatch e)
        {
            mProcessedItemsCount++;
            // Enumerates the matched paths to count them and adds the result to the running total.
            mMatchedImagesCount += e.MatchedImagesFullPaths.Count();
        }

        private async Task StopAction()
        {
            // Cancels through the progress object, whose token source was published when the run
            // started.
            if (mMatchProgress != null)
                mMatchProgress.Cancel();
        }

        private string BuildProgressText()
        {
            return string.Format("Previews assigned: {0}, Processed assets: {1}", mMatchedImagesCount, mProcessedItemsCount);
        }

        private void PushFinishedNotification()
        {
            mPopupNotificationsQueue.PushNotificationWithButton(
                string.Format("{0} tool has finished processing your assets.", mParams.ToolName),
                "SEE DETAILS", true /*isButtonExternalLink*/, TimeSpan.FromSeconds(5), 
                () =>
                {
                    // Turns the ", " separator into blank lines, so the dialog shows "Previews
                    // assigned: 3" and "Processed assets: 2" on separate lines.
                    var message = mBackgroundProcessReporter.Message.Replace(", ", "\n\n");
                    mMessageDialog.ShowInfoAsync(message);
                });
        }
    }

    /// <summary>
    /// Every property is set only by the constructor and is read-only from outside.
    /// </summary>
    internal class AutoAssignPreviewsActionParams
    {
        public string ToolName { get; private set; }
        public IItemPreviewsMatchSettingsBase Settings { get; private set; }
        public System.Collections.Generic.IEnumerable<IO.DirectoryPath> RepositoryPaths { get; private set; }


        public AutoAssignPreviewsActionParams(string toolName, IItemPreviewsMatchSettingsBase settings, System.Collections.Generic.IEnumerable<IO.DirectoryPath> repositoryPaths)
        {
            ToolName = toolName;
            Settings = settings;
            RepositoryPaths = repositoryPaths;
        }
    }
}
