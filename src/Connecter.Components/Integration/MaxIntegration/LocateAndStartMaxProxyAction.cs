/*
 * Offers the user a choice between stopping a running dedicated 3ds Max instance and starting a
 * new one, then starts a MaxProxy for the chosen executable. A new instance can be set up
 * automatically from the located installations, by browsing for an executable, or with developer
 * startup options. ExecuteAsync shows the first dialog, and the button callbacks carry out the
 * chosen path. Each path reports its outcome through the shared TaskCompletionSource, which
 * ExecuteAsync awaits before returning the proxy. A canceled source becomes a Cancelled result,
 * and an exception set on it becomes a Failed result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Services;
using Connecter.Extensibility;
using sybelio.IO;
using sybelio.Diagnostics;

namespace Connecter.Components.Integration.MaxIntegration
{
	internal class LocateAndStartMaxProxyAction
	{
		readonly IFileSystem mFileSystem;
		readonly IMessageDialog mMessageDialog;
		readonly ISettingsDialog mSettingsDialog;
		readonly IMultiButtonDialog mMultiButtonDialog;
		readonly IFileBrowserDialog mFileBrowserDialog;
		readonly IPopupNotificationsQueue mPopupNotificationQueue;
		readonly bool mHasRunningInstance;
		readonly bool mNotifyUserOnCancel;
		readonly bool mShowDevOptions;
		readonly BackgroundProcessReporter mBackgroundProcessReporter;

		/// <summary>
		/// Shared completion signal between the button callbacks and ExecuteAsync: a result means
		/// mProxy has started, a cancel means the user backed out of a nested dialog, and an
		/// exception means starting failed.
		/// </summary>
		readonly TaskCompletionSource<bool> mStartMaxTCS = new TaskCompletionSource<bool>();
		MaxProxy mProxy;

		/// <summary>
		/// Static, so the same settings object is passed to every developer settings dialog across
		/// all instances of this action; it is created lazily in ShowSettingsDialogAsync.
		/// </summary>
		static MaxStartupSettings msLastStartupSettings;

		public LocateAndStartMaxProxyAction(
			IFileSystem fileSystem, 
			IMessageDialog messageDialog,
			ISettingsDialog settingsDialog,
			IFileBrowserDialog fileBrowserDialog,
			IMultiButtonDialog multiButtonDialog,
			IPopupNotificationsQueue popupNotificationQueue,
			LocateAndStartMaxProxyActionParams prms)
		{
			mFileSystem = fileSystem;
			mMessageDialog = messageDialog;
			mSettingsDialog = settingsDialog;
			mFileBrowserDialog = fileBrowserDialog;
			mMultiButtonDialog = multiButtonDialog;
			mPopupNotificationQueue = popupNotificationQueue;
			mHasRunningInstance = prms.HasRunningInstance;
			mNotifyUserOnCancel = prms.NotifyUserOnCancel;
			mShowDevOptions = prms.ShowDevOptions;
			mBackgroundProcessReporter = prms.BackgroundProcessReporter;
		}

		public async Task<LocateAndStartMaxProxyResult> ExecuteAsync()
		{
			try {
				var installations = await MaxLocator.LocateAsync().ConfigureAwait(false);

				var mda = new MultiButtonDialogOptions() {
					Caption = "Dedicated 3ds Max",
					CloseOnButtonClick = true
				};

				// Set only by the Stop button's lambda and read after the dialog closes; the
				// Cancel check runs first, so Cancel takes precedence.
				bool stopCurrentInstance = false;

				// With a running instance only Stop is offered, plus the developer option;
				// otherwise Auto setup appears only when at least one installation was found.
				if (mHasRunningInstance) {
					mda.AddButton("Stop", () => stopCurrentInstance = true);
				} else {
					if (installations.Any())
						mda.AddButton("Auto setup", () => OnAutoSetupSelected(installations));

					mda.AddButton("Manual setup", () => ManuallyBrowseForExeAsync());
				}

				if (mShowDevOptions)
					mda.AddButton("(DEV only) Manual setup for DEVS", () => OnDevSetupSelected(installations));

				var result = await mMultiButtonDialog.ShowDialogAsync(mda).ConfigureAwait(false);

				if (result == MultiButtonDialogResult.Cancel) {
					if (mNotifyUserOnCancel)
						mPopupNotificationQueue.PushNotification("To setup 3ds Max dedicated instance go to Tools > Dedicated 3ds Max");
					
					return LocateAndStartMaxProxyResult.Cancelled();
				}

				// Returns without awaiting mStartMaxTCS, because the Stop path never completes it.
				if (stopCurrentInstance)
					return LocateAndStartMaxProxyResult.StopCurrentInstance();

				// Waits until startup process has finished...
				await mStartMaxTCS.Task.ConfigureAwait(false);

				return LocateAndStartMaxProxyResult.Successful(mProxy);

			} catch(OperationCanceledException) {
				return LocateAndStartMaxProxyResult.Cancelled();

			} catch(Exception ex) {
				Log.Error(ex, "Error while starting max");

				mPopupNotificationQueue.PushNotificationWithIcon(ex.Message, "MessageDialogErrorIconGeometry");

				var maxProcessStatus = StartMaxProcessStatus.UnexpectedError;

				// The start methods throw FileNotFoundException when the executable is missing,
				// which maps to the more specific status.
				if (ex is FileNotFoundException)
					maxProcessStatus = StartMaxProcessStatus.MaxExecutableNotFound;

				return LocateAndStartMaxProxyResult.Failed(maxProcessStatus, ex);
			}
		}

		async Task OnAutoSetupSelected(IEnumerable<MaxInstallationInfo> installations)
		{
			var mda = new MultiButtonDialogOptions() {
				Caption = "Select 3ds Max Version",
				CloseOnButtonClick = true
			};

			foreach (var installation in installations)
				mda.AddButton(GetFormatButtonCaption(installation), () => TryStartMaxAsync(installation.ExeFilePath));

			var result = await mMultiButtonDialog.ShowDialogAsync(mda).ConfigureAwait(false);

			// Cancel ends the whole flow; otherwise this waits for the start launched by the
			// clicked installation button.
			if (result == MultiButtonDialogResult.Cancel) {
				mStartMaxTCS.SetCanceled();
			} else
				await mStartMaxTCS.Task.ConfigureAwait(false);
		}

		async Task OnDevSetupSelected(IEnumerable<MaxInstallationInfo> installations)
		{
			var mda = new MultiButtonDialogOptions() {
				Caption = "Start 3ds Max",
				CloseOnButtonClick = true
			};

			foreach (var installation in installations)
				mda.AddButton(installation.ToString(), () => StartMaxForDevsAsync(installation.ExeFilePath));

			var result = await mMultiButtonDialog.ShowDialogAsync(mda).ConfigureAwait(false);

			if (result == MultiButtonDialogResult.Cancel) {
				mStartMaxTCS.SetCanceled();
			} else
				await mStartMaxTCS.Task.ConfigureAwait(false);
		}

		async Task StartMaxForDevsAsync(FilePath exeFilePath)
		{
			try {
				if (!mFileSystem.FileExists(exeFilePath))
					throw new FileNotFoundException("Max executable not found");

				var settingsDialogResult = await ShowSettingsDialogAsync().ConfigureAwait(false);

				if (settingsDialogResult.UserChoice == DialogUserChoice.Cancel) {
					mStartMaxTCS.SetCanceled();
					return;
				}

				var settings = settingsDialogResult.GetSettings<MaxStartupSettings>();

				// Unlike the automatic path, options and additional arguments come from the user's
				// settings, and an empty path is passed where StartMaxAsync passes the bridge
				// script.
				mProxy = new MaxProxy(new MaxProcessStartInfo(exeFilePath, settings.ToMaxStartupOptions(), settings.AdditionalArgs, FilePath.Empty), mBackgroundProcessReporter);

				await mProxy.StartAsync().ConfigureAwait(false);

				mStartMaxTCS.SetResult(true);

			} catch(Exception ex) {
				mStartMaxTCS.SetException(ex);
			}
		}

		async Task TryStartMaxAsync(FilePath exeFilePath)
		{
			// If the executable is missing, answering Yes hands control to manual browsing, which
			// then completes the source; any other answer cancels.
			if (!mFileSystem.FileExists(exeFilePath)) {
				var result = await mMessageDialog.ShowQuestionAsync("3dsmax.exe not found. Browse manually?", "Yes", "No", false, "Cancel").ConfigureAwait(false);

				if (result == MessageDialogResult.OK) {
					ManuallyBrowseForExeAsync();
					return;
				}
				
				mStartMaxTCS.SetCanceled();
				return;
			}

			// Not awaited: the outcome reaches ExecuteAsync only through mStartMaxTCS, which
			// StartMaxAsync completes itself, including on error.
			StartMaxAsync(exeFilePath);
		}

		async Task StartMaxAsync(FilePath exeFilePath)
		{
			try {
				// Checked again because manual browsing calls this method directly, without the
				// check in TryStartMaxAsync.
				if (!mFileSystem.FileExists(exeFilePath))
					throw new FileNotFoundException("Max executable not found");
				
				// Fixed options for the automatic and manual paths, paired with the configured
				// bridge script.
				var maxOpts = MaxStartupOptions.Comx | MaxStartupOptions.Mxs | MaxStartupOptions.Silent;
				var bridgeScriptFilePath = MaxIntegrationSettings.BridgeScriptFilePath;

				mProxy = new MaxProxy(new MaxProcessStartInfo(exeFilePath, maxOpts, bridgeScriptFilePath), mBackgroundProcessReporter);

				await mProxy.StartAsync().ConfigureAwait(false);

				mStartMaxTCS.SetResult(true);

			} catch(Exception ex) {
				mStartMaxTCS.SetException(ex);
			}
		}

		async Task ManuallyBrowseForExeAsync()
		{
			try {
				var exeFilter = new DialogFilesFilter("Select 3ds Max executable", FileExtensions.EXE);

				var exeFile = await mFileBrowserDialog.BrowseForFileAsync(exeFilter).ConfigureAwait(false);

				// An empty selection, meaning the user closed the browser without choosing a file,
				// counts as a cancel.
				if (exeFile.IsNullOrEmpty()) {
					mStartMaxTCS.SetCanceled();
					return;
				}
				
				// Not awaited; StartMaxAsync sets the result or exception on mStartMaxTCS itself.
				StartMaxAsync(exeFile);

			} catch (Exception ex) {
				mStartMaxTCS.SetException(ex);
			}
		}

		static string GetFormatButtonCaption(MaxInstallationInfo installation)
		{
			// For example: "3ds Max 2020 in C:\...\3dsmax.exe".
			return string.Format("3ds Max {0} in {1}", FormatVersion(installation), installation.ExeFilePath);
		}

		static string FormatVersion(MaxInstallationInfo installation)
		{
			// Prefers the number in the product name, so "Autodesk 3ds Max 2020" yields "2020".
			var versionMatch = Regex.Match(installation.ProductName, @"3ds max (\d+)", RegexOptions.IgnoreCase);

			if (versionMatch.Success)
				return versionMatch.Result("$1");

			// Fallback when the name has no version: Major 22 gives "20" followed by 20, that is
			// "2020".
			return string.Format("20{0}", (installation.Version.Major - 2));
		}

		async Task<SettingsDialogResult> ShowSettingsDialogAsync()
		{
			if (msLastStartupSettings == null)
				msLastStartupSettings = new MaxStartupSettings();

			var opts = new SettingsDialogOptions(msLastStartupSettings) {
				Title = "Select startup options"
			};

			return await mSettingsDialog.ShowDialogAsync(opts).ConfigureAwait(false);
		}
	}
}
