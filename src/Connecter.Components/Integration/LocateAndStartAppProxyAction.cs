using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Services;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Components.Integration
{
    /// <summary>
    /// A class that handles locating and starting a selected application (it's executable), by presenting the user with 
    /// multiple options.
    /// This class is part of the implementation and subject to change.
    /// </summary>
    /// <remarks>
    /// After the <see cref="ExecuteAsync"/> is returned, if that's successful, the consumer has access to the created <see cref="DedicatedInstanceProxy"/> which is a proxy to
    /// a target dedicated instance.
    /// </remarks>
    class LocateAndStartAppProxyAction
    {
        readonly IFileSystem mFileSystem;
        readonly IMessageDialog mMessageDialog;
        readonly IMultiButtonDialog mMultiButtonDialog;
        readonly IFileBrowserDialog mFileBrowserDialog;
        readonly IRequestResponseLogger mRequestResponseLogger;
        readonly IPopupNotificationsQueue mPopupNotificationQueue;
        readonly IDedicatedInstanceStarter mDedicatedInstanceStarter;
        readonly IDedicatedInstanceLocator mDedicatedInstanceLocator;
        readonly BackgroundProcessReporter mBackgroundProcessReporter;
        readonly LocateAndStartAppProxyActionParams mParams;
        readonly bool mHasRunningInstance;
        readonly DedicatedInstanceInfo mDedicatedInstanceInfo;
        readonly DedicatedInstanceKeepAliveSettings mKeepAliveSettings;
        readonly ServiceMode mServiceMode;

        /// <summary>
        /// Completed by exactly one path: SetResult after a successful start, SetCanceled when a
        /// dialog or browse is dismissed, SetException on failure. A TaskCompletionSource accepts
        /// only one completion.
        /// </summary>
        readonly TaskCompletionSource<bool> mStartAppTCS = new TaskCompletionSource<bool>();
        bool mStopInstanceIssuedByUser = false;
        bool mStopCurrentInstance = false;
        DedicatedInstanceProxy mProxy;

        public LocateAndStartAppProxyAction(IFileSystem fileSystem, IMessageDialog messageDialog, IFileBrowserDialog fileBrowserDialog, 
            IMultiButtonDialog multiButtonDialog,
            IRequestResponseLogger requestResponseLogger,
            IPopupNotificationsQueue popupNotificationQueue, IDedicatedInstanceStarter dedicatedInstanceStarter, IDedicatedInstanceLocator dedicatedInstanceLocator,
            BackgroundProcessReporter backgroundProcessReporter,
            LocateAndStartAppProxyActionParams prms)
        {
            mFileSystem = fileSystem;
            mMessageDialog = messageDialog;
            mRequestResponseLogger = requestResponseLogger;
            mFileBrowserDialog = fileBrowserDialog;
            mMultiButtonDialog = multiButtonDialog;
            mPopupNotificationQueue = popupNotificationQueue;
            mDedicatedInstanceStarter = dedicatedInstanceStarter;
            mDedicatedInstanceLocator = dedicatedInstanceLocator;
            mBackgroundProcessReporter = backgroundProcessReporter;
            mParams = prms;

            mHasRunningInstance = prms.HasRunningInstance;
            mDedicatedInstanceInfo = prms.DedicatedInstanceInfo;
            mServiceMode = prms.ServiceMode;
            mKeepAliveSettings = prms.KeepAliveSettings;
        }

        /// <summary>
        /// Shows the setup or stop dialog, then waits for the chosen start path. Exceptions are
        /// never thrown to the caller; they become a Failed result after being logged and shown as
        /// a popup.
        /// </summary>
        public async Task<LocateAndStartAppProxyResult> ExecuteAsync() 
        {
            LocateAndStartAppProxyResult result = null;
            try
            {
                var installations = await mDedicatedInstanceLocator.LocateAsync().ConfigureAwait(false);

                var @params = GetDialogOptions(installations);

                var dlgResult = await mMultiButtonDialog.ShowDialogAsync(@params).ConfigureAwait(false);

                if (dlgResult == MultiButtonDialogResult.ClosedByUser)
                {
                    result = CanceledByUser();
                    return result;
                }

                // if we stopped the current instance on purpose, return a different result
                if(mStopCurrentInstance)
                {
                    result = LocateAndStartAppProxyResult.StopCurrentInstance();
                    return result;
                }

                // A cancelled mStartAppTCS makes this await throw an OperationCanceledException,
                // which yields Cancelled() without the setup notification; a faulted one rethrows
                // the original exception into the general handler.
                await mStartAppTCS.Task.ConfigureAwait(false);

                // Set from the Stop button of the starting notification. It is read only after the
                // start finishes, so the instance started meanwhile is stopped here and a
                // cancellation reported.
                if (mStopInstanceIssuedByUser)
                {
                    mProxy.Dispose();
                    result = CanceledByUser();
                    return result;
                }

                result = LocateAndStartAppProxyResult.Successful(mProxy);
            }
            catch (OperationCanceledException)
            {
                result = LocateAndStartAppProxyResult.Cancelled();
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while starting app");

                mPopupNotificationQueue.PushNotificationWithIcon(e.Message, "MessageDialogErrorIconGeometry");

                // Any failure other than a missing executable is reported as an unexpected error.
                StartAppProcessStatus exampleStatus = StartAppProcessStatus.UnexpectedError;
                // StartAppAsync throws this for a missing executable and relays it through
                // mStartAppTCS, so it arrives here as the same exception type.
                if(e is System.IO.FileNotFoundException )
                {
                    exampleStatus = StartAppProcessStatus.ExecutableNotFound;
                }

                result = LocateAndStartAppProxyResult.Failed(exampleStatus, e);
            }
            finally
            {
                // remove the event handler, so it's not triggered again
                if(mProxy != null)
                {
                    // mProxy stays null when no start was attempted, for example after Cancel or
                    // Stop.
                    mProxy.StaringNewSession -= OnProxyStaringNewSessionEventHandler;
                }
            }


            return result;
        }

        LocateAndStartAppProxyResult CanceledByUser()
        {
            // show a notification to notify the user no matter which button was dissmissed/closed (this is like the 'X' button, because if this method 
            //  is called, no dedicated instance has been started)
            if (mServiceMode == ServiceMode.Dedicated)
            {
                // Only dedicated mode tells the user how to set the instance up later.
                mPopupNotificationQueue.PushNotification(PopupNotificationMessages.Integrations.GetToSetupDedicatedInstanceMessageText(mDedicatedInstanceInfo.ApplicationName));
            }

            return LocateAndStartAppProxyResult.Cancelled();
        }

        MultiButtonDialogOptions GetDialogOptions(IEnumerable<AppInstallationInfo> installations)
        {
            var @params = new MultiButtonDialogOptions
            {
                Caption = DialogCaptions.DedicatedInstnceActionCaption(mDedicatedInstanceInfo.ApplicationName),
                CloseOnButtonClick = true,
            };

            // determine if the dialog will have the 'Stop' button as its only option (this means that there is a currently running instance)
            //  or it will have the 'Auto setup' and 'Manual setup' options, because no instance has not been launched yet.
            mStopCurrentInstance = false;
            // A running instance gets only a Stop option. Otherwise the user chooses between
            // automatic and manual setup.
            if (mHasRunningInstance)
            {
                @params.AddButton("Stop", () =>
                {
                    mStopCurrentInstance = true;
                }, false);
            }
            else
            {
                // if there are automatic installations found, give option to auto setup
                if (installations.Any())
                {
                    @params.AddButton("Auto setup", () => OnAutoSetupSelected(installations), false);
                }

                // give option to manual setup (browse for file)
                @params.AddButton("Manual setup", () => ManuallyBrowseForExeAsync(), false);
            }

            return @params;
        }

        async Task OnAutoSetupSelected(IEnumerable<AppInstallationInfo> installations)
        {
            var @params = new MultiButtonDialogOptions
            {
                Caption = QuestionMessages.SelectApplicationVersion(mDedicatedInstanceInfo.ApplicationName),
                CloseOnButtonClick = true,
            };

            // add each installation info as an option
            foreach (var installation in installations)
            {
                @params.AddButton(
                    GetButtonCaption(installation),
                    () => TryStartAppAsync(installation.ExeFilePath), false);
            }

            var dlgResult = await mMultiButtonDialog.ShowDialogAsync(@params).ConfigureAwait(false);

            // if cancelled, then close the initial dialog as well
            if (dlgResult == MultiButtonDialogResult.ClosedByUser)
            {
                // Cancelling the version list cancels the whole action, not just this dialog.
                mStartAppTCS.SetCanceled();
                return;
            }

            // Keeps this button task pending until the chosen installation finishes starting or
            // fails.
            await mStartAppTCS.Task.ConfigureAwait(false);
        }

        async Task TryStartAppAsync(FilePath exeFilePath)
        {
            // A listed installation may have been removed since it was located. "No" cancels the
            // whole action.
            if(!mFileSystem.FileExists(exeFilePath))
            {
                var result = await mMessageDialog.ShowQuestionAsync(QuestionMessages.ExecutableNotFoundBrowseManually(mDedicatedInstanceInfo.ApplicationName), "Yes", "No").ConfigureAwait(false);
                if(result == MessageDialogResult.Yes)
                {
                    // Not awaited. The outcome reaches ExecuteAsync only through mStartAppTCS.
                    ManuallyBrowseForExeAsync();
                }
                else
                {
                    mStartAppTCS.SetCanceled();
                }

                return;
            }

            // Not awaited. StartAppAsync reports success or failure through mStartAppTCS.
            StartAppAsync(exeFilePath);
        }

        async Task StartAppAsync(FilePath exeFilePath)
        {
            try
            {
                // Repeated here because the manual browse path reaches this method without going
                // through TryStartAppAsync.
                if(!mFileSystem.FileExists(exeFilePath))
                {
                    throw new System.IO.FileNotFoundException("Executable not found");
                }

                // if dedicated instance, show notification
                if(mServiceMode == ServiceMode.Dedicated)
                {
                    mPopupNotificationQueue.PushNotificationWithButton(PopupNotificationMessages.Integrations.StartingDedicatedInstance(mDedicatedInstanceInfo.ApplicationName, mDedicatedInstanceInfo.InstanceName),
                        "Stop", true, StopProcess);
                }

                // start the new instance
                mProxy = new DedicatedInstanceProxy(mDedicatedInstanceStarter, mRequestResponseLogger, mBackgroundProcessReporter, exeFilePath, mDedicatedInstanceInfo, mKeepAliveSettings, mParams.AutoStopSettings);
                // Subscribed before StartAsync so the handler is already attached while the
                // instance starts. ExecuteAsync detaches it in its finally block.
                mProxy.StaringNewSession += OnProxyStaringNewSessionEventHandler;
                await mProxy.StartAsync(mParams.AdditionalStartedData).ConfigureAwait(false);

                mStartAppTCS.SetResult(true);
            }
            catch(Exception e)
            {
                mStartAppTCS.SetException(e);
            }
        }

        async Task ManuallyBrowseForExeAsync()
        {
            try
            {
                var @params = new DialogFilesFilter(QuestionMessages.SelectExecutable(mDedicatedInstanceInfo.ApplicationName), FileExtensions.EXE);
                var filePath = await mFileBrowserDialog.BrowseForFileAsync(@params).ConfigureAwait(false);
                // A null or empty path means the browse dialog was dismissed, which cancels the
                // action.
                if (filePath.IsNullOrEmpty())
                {
                    mStartAppTCS.SetCanceled();
                    return;
                }

                // Not awaited. Exceptions from the start are caught inside StartAppAsync and set
                // on mStartAppTCS.
                StartAppAsync(filePath);
            }
            catch(Exception e)
            {
                mStartAppTCS.SetException(e);
            }
        }

        string GetButtonCaption(AppInstallationInfo installation)
        {
            // An installation named "Tool 5" at C:\Apps\tool.exe gives the caption "Tool 5 in
            // C:\Apps\tool.exe".
            return $"{installation.DisplayName} in {installation.ExeFilePath}";
        }


        void OnProxyStaringNewSessionEventHandler(object sender, EventArgs e)
        {
            // The notification's callback sets mStopInstanceIssuedByUser. ExecuteAsync reads that flag
            // after it awaits the start.
            mPopupNotificationQueue.PushNotification(PopupNotificationsFactory.StartingNewDedicatedInstance(mDedicatedInstanceInfo, () => mStopInstanceIssuedByUser = true));
        }

        void StopProcess()
        {
            mStopInstanceIssuedByUser = true;
        }
    }
}
