/*
 * Forwards integration messages to a dedicated external process wrapped by a MaxProxy, and starts
 * that process when it is needed. SendMessageAsync starts the process lazily, first from the saved
 * configuration and then through LocateAndStartMaxProxyAction. That path, the reporter's start and
 * stop callbacks and the StartNewMax bus handler all serialize on mStartStopMaxLock. mMaxProxy,
 * the Status property and the BackgroundProcessReporter are shared state that SetCurrentProxy and
 * StopCurrentInstanceNonLocking keep in step. Initialize must run first, since it sets the
 * starting status and registers the reporter; ShutDown saves the executable path and
 * ReleaseResources disposes the proxy.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
	using System;
	using System.ComponentModel.Composition;
	using System.Threading;
	using System.Threading.Tasks;
	using Connecter.Extensibility;
	using Connecter.Threading;
	using Connecter.Services;
	using sybelio.Diagnostics;
	using sybelio.IO;

	[Export(typeof(IMaxIntegrationMessageSender))]
	[Export(typeof(IApplicationComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	class MaxIntegrationMessageSender : ApplicationComponentBase, IMaxIntegrationMessageSender
	{
		const string ProcessName = "Dedicated 3ds Max";
		const int MaxActivitiesCount = 50;

		readonly IFileSystem mFileSystem;
		readonly IMessageDialog mMessageDialog;
		readonly ISettingsDialog mSettingsDialog;
		readonly IMultiButtonDialog mMultiButtonDialog;
		readonly IFileBrowserDialog mFileBrowserDialog;
		readonly IPopupNotificationsQueue mPopupNotificationQueue;

		readonly IBackgroundProcessesManager mBackgroundProcessesManager;
		readonly BackgroundProcessReporter mBackgroundProcessReporter;
		
		/// <summary>
		/// True while a start sequence runs, including the time spent waiting for the lock. It is
		/// read without the lock so callers can show a notification or skip a second start instead
		/// of queueing.
		/// </summary>
		volatile bool mIsStarting3dsMax;

		/// <summary>
		/// Held by both start paths, the reporter start callback and StopCurrentInstanceAsync, so
		/// only one of them replaces or clears mMaxProxy at a time.
		/// </summary>
		readonly AsyncLock mStartStopMaxLock = new AsyncLock();
		/// <summary>
		/// Null whenever no instance is running; a null value here is what triggers the lazy start
		/// in SendMessageAsync.
		/// </summary>
		MaxProxy mMaxProxy;

		MaxIntegrationMessageSenderStatus mStatus;
		public MaxIntegrationMessageSenderStatus Status
		{
			get { return this.mStatus; }

			// StatusChanged fires only on a real change, so assigning the current value again
			// stays silent.
			private set
			{
				if (this.mStatus == value)
				{
					// Nothing changed.
					return;
				}

				this.mStatus = value;
				this.RaiseStatusChanged();
			}
		}

		[ImportingConstructor]
		public MaxIntegrationMessageSender(
			IFileSystem fileSystem, 
			IMessageDialog messageDialog, 
			ISettingsDialog settingsDialog,
			IMultiButtonDialog multiButtonDialog, 
			IFileBrowserDialog fileBrowserDialog, 
			IPopupNotificationsQueue popupNotificationQueue,
			IBackgroundProcessesManager backgroundProcessesManager)
		{
			this.mFileSystem = fileSystem;
			this.mMessageDialog = messageDialog;
			this.mSettingsDialog = settingsDialog;
			this.mMultiButtonDialog = multiButtonDialog;
			this.mFileBrowserDialog = fileBrowserDialog;
			this.mPopupNotificationQueue = popupNotificationQueue;
			this.mBackgroundProcessesManager = backgroundProcessesManager;

			// Start and stop requests made through the reporter call back into the two callback
			// methods of this class.
			this.mBackgroundProcessReporter = new BackgroundProcessReporter(
				ProcessName,
				"Runs a dedicated 3ds Max instance",
				BackgroundProcessStartupType.UserApproved,
				false,
				false,
				false,
				MaxActivitiesCount,
				this.BackgroundProcessReporterStartMethodCallbackAsync,
				this.BackgroundProcessReporterStopMethodCallbackAsync);
		}

		public event EventHandler StatusChanged;

		public override AppComponentInitResult Initialize()
		{
			// With no installation found the reporter is left Inactive and CanStart is never set,
			// so it cannot be started from the reporter.
			if (MaxLocator.HasAvailableInstallations)
			{
				this.Status = MaxIntegrationMessageSenderStatus.MaxAvailable;
			}
			else
			{
				this.Status = MaxIntegrationMessageSenderStatus.NaxNotAvailable;
			}

			MessageBus.RegistedMessageHandler<StartNewMax>(this.OnStartNewMaxMessageHandler);

			if (this.Status == MaxIntegrationMessageSenderStatus.MaxAvailable)
			{
				this.mBackgroundProcessReporter.CanStart = true;
				this.mBackgroundProcessReporter.Status = BackgroundProcessStatus.NotStarted;
			}
			else
			{
				this.mBackgroundProcessReporter.Status = BackgroundProcessStatus.Inactive;
			}

			this.mBackgroundProcessesManager.RegisterProcess(this.mBackgroundProcessReporter);

			return AppComponentInitResult.Keep;
		}

		public override void ShutDown()
		{
			// Stores the running proxy's executable path so that TryStartLastUsedMaxAsync can
			// start the same executable next time. Failures are only logged, so shutdown carries
			// on.
			if (this.mMaxProxy != null)
			{
				try
				{
					MaxIntegrationSettings.DedicatedMaxInstanceConfig = new DedicatedMaxInstanceConfiguration(this.mMaxProxy.MaxProcessStartInfo.ProcessPath.FullPath);
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Error while saving current configuration");
				}
			}
		}

		public override void ReleaseResources()
		{
			this.DisposeCurrentProxy();
		}

		public async Task<SendIntegrationMessageResult<TResponse>> SendMessageAsync<TResponse>(IntegrationMessage message, ServiceMode serviceMode, CancellationToken cancellation)
		{
			// Disabled follows a user cancel with no proxy, or an explicit stop. In that state no
			// start is attempted and every request fails at once. The popup appears only in Normal
			// mode, so other modes fail silently.
			if (this.Status == MaxIntegrationMessageSenderStatus.Disabled)
			{
				if (serviceMode == ServiceMode.Normal)
				{
					this.mPopupNotificationQueue.PushNotification(
						"3ds Max is not available",
						"To setup 3ds Max dedicated instance go to Tools > Dedicated 3ds Max");
				}

				return SendIntegrationMessageResult<TResponse>.ServiceUnavailable;
			}

			// The notice only informs the user. This request does not return here; if no proxy
			// exists yet it waits on the lock below, behind the start already in progress.
			if (this.mIsStarting3dsMax && serviceMode == ServiceMode.Normal)
			{
				this.mPopupNotificationQueue.PushNotificationWithButton(
					"Starting 3ds Max dedicated instance. This may take some moments.", 
					"Stop",
					true,
					() => 
					{
						this.StopCurrentInstanceAsync();
					});
			}
			
			// A lazy start happens only in the MaxAvailable state. With NaxNotAvailable, mMaxProxy
			// stays null and the request returns ServiceUnavailable.
			if (this.Status == MaxIntegrationMessageSenderStatus.MaxAvailable && this.mMaxProxy == null)
			{
				await this.StartLastUsedOrNewMaxInstanceAsync().ConfigureAwait(false);
			}

			// Read once into a local, because a concurrent stop can set the field to null between
			// the checks and the send.
			var maxProxy = this.mMaxProxy;

			if (maxProxy == null)
			{
				return SendIntegrationMessageResult<TResponse>.ServiceUnavailable;
			}

			if (maxProxy.Status == MaxProxyStatus.Errored)
			{
				if (serviceMode == ServiceMode.Normal)
				{
					this.mPopupNotificationQueue.PushNotification(
						"3ds Max is not available",
						"To setup 3ds Max dedicated instance go to Tools > Dedicated 3ds Max");
				}

				return SendIntegrationMessageResult<TResponse>.ServiceUnavailable;
			}

			try
			{
				// Cancellation is rethrown unchanged. Any other failure is logged and recorded on
				// the reporter, then rethrown to the caller.
				return await maxProxy.SendRequestResponseMessageAsync<TResponse>(message, cancellation).ConfigureAwait(false);
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (ObjectDisposedException)
			{
				// The instance was stopped while this request was in flight.
				return SendIntegrationMessageResult<TResponse>.ServiceUnavailable;
			}
			catch (Exception exception)
			{
				Log.Error(exception, "Error while sending message");
				this.mBackgroundProcessReporter.AddError("Error while sending message {0}", exception.Message);
				throw;
			}
		}

		async Task StartLastUsedOrNewMaxInstanceAsync()
		{
			// Set before waiting for the lock, so concurrent callers see that a start is already
			// under way.
			this.mIsStarting3dsMax = true;

			try
			{
				using (await this.mStartStopMaxLock.AcquireLockAsync().ConfigureAwait(false))
				{
					// If the dedicated Max instance is not available
					// try to start it.
					if (this.mMaxProxy == null)
					{
						// The saved configuration is tried without any dialog. The interactive
						// action, which notifies the user on cancel, runs only if that attempt
						// leaves no proxy.
						await this.TryStartLastUsedMaxAsync().ConfigureAwait(false);
					}

					// If Max is still not running 
					// show the start Max dialog and wait for the user input.
					if (this.mMaxProxy == null)
					{
						await this.StartMaxProxyCoreAsync(notifyUserOnCancel: true, showDevOptions: false).ConfigureAwait(false);
					}
				}
			}
			finally
			{
				this.mIsStarting3dsMax = false;
			}
		}

		Task TryStartLastUsedMaxAsync()
		{
			// Runs on the thread pool and catches every exception. A failed attempt therefore
			// still completes normally and simply leaves mMaxProxy null for the interactive
			// fallback.
			return Task.Run(async () =>
			{
				try
				{
					DedicatedMaxInstanceConfiguration savedConfiguration = MaxIntegrationSettings.DedicatedMaxInstanceConfig;
					if (savedConfiguration == null)
					{
						return;
					}

					string maxExeFilePath = MaxIntegrationSettings.DedicatedMaxInstanceConfig.ExeFileFullPath;
					// Requires a non-empty path that points to an existing file; otherwise the
					// saved configuration is ignored.
					if (!maxExeFilePath.IsNotNullOrEmpty() || !this.mFileSystem.FileExists(maxExeFilePath))
					{
						return;
					}

					MaxStartupOptions startupOptions =
						MaxStartupOptions.NoHomeReferenceLoadingIsEnabled |
						MaxStartupOptions.ExitWhenScriptFailsIsEnabled |
						MaxStartupOptions.MultiSession |
						MaxStartupOptions.NoMaxStartupScript;

					var proxy = new MaxProxy(
						new MaxProcessStartInfo(maxExeFilePath.ToFilePath(), startupOptions, MaxIntegrationSettings.BridgeScriptFilePath),
						this.mBackgroundProcessReporter);

					await proxy.StartAsync().ConfigureAwait(false);

					// No old proxy is disposed here, because the caller only reaches this code
					// while mMaxProxy is null under the lock.
					this.SetCurrentProxy(proxy);
				}
				catch (Exception exception)
				{
					Log.Error(exception, "Error while starting max instance from saved data");
				}
			});
		}

		/// <summary>
		/// Serves the StartNewMax bus message. It skips the saved configuration, shows no notice on
		/// cancel and passes the dev-options choice through to the action.
		/// </summary>
		async Task StartNewMaxProxyAsync(bool addDevOptions)
		{
			this.mIsStarting3dsMax = true;

			try
			{
				using (await this.mStartStopMaxLock.AcquireLockAsync().ConfigureAwait(false))
				{
					await this.StartMaxProxyCoreAsync(notifyUserOnCancel: false, showDevOptions: addDevOptions).ConfigureAwait(false);
				}
			}
			finally
			{
				this.mIsStarting3dsMax = false;
			}
		}

		async Task StartMaxProxyCoreAsync(bool notifyUserOnCancel, bool showDevOptions)
		{
			// isRestart is true when an instance is already running, so the action can be used to
			// replace the current proxy.
			var action = new LocateAndStartMaxProxyAction(
				this.mFileSystem,
				this.mMessageDialog,
				this.mSettingsDialog,
				this.mFileBrowserDialog,
				this.mMultiButtonDialog,
				this.mPopupNotificationQueue,
				new LocateAndStartMaxProxyActionParams(
					isRestart: this.mMaxProxy != null,
					notifyUserOnCancel: notifyUserOnCancel,
					showDevOptions: showDevOptions,
					bgReporter: this.mBackgroundProcessReporter));

			LocateAndStartMaxProxyResult result = 
				await action.ExecuteAsync().ConfigureAwait(false);

			// On success the old proxy is disposed before the new one is installed, so at most one
			// proxy is subscribed at a time. A cancel disables the sender only when nothing is
			// running, so cancelling a restart keeps the current instance.
			if (result.IsSuccessful)
			{
				this.DisposeCurrentProxy();
				this.SetCurrentProxy(result.Proxy);
			}
			else if (result.UserChoice == LocateAndStartMaxProxyUserChoise.Cancelled)
			{
				if (this.mMaxProxy == null)
				{
					this.Status = MaxIntegrationMessageSenderStatus.Disabled;
				}
			}
			else if (result.UserChoice == LocateAndStartMaxProxyUserChoise.StopCurrentInstance)
			{
				// The non-locking variant is used because every caller of this method already
				// holds mStartStopMaxLock.
				this.StopCurrentInstanceNonLocking();
			}
			else
			{
				this.HandleError(result);
			}
		}

		/// <summary>
		/// Status becomes MaxAvailable even when the proxy is already Errored. In that case the
		/// reporter shows Error, and SendMessageAsync returns ServiceUnavailable through its proxy
		/// status check.
		/// </summary>
		void SetCurrentProxy(MaxProxy proxy)
		{
			this.mMaxProxy = proxy;

			this.mMaxProxy.StatusChanged += this.OnMaxProxyStatusChangedEventHandler;
			this.Status = MaxIntegrationMessageSenderStatus.MaxAvailable;

			if (this.mMaxProxy.Status == MaxProxyStatus.Errored)
			{
				this.mBackgroundProcessReporter.Status = BackgroundProcessStatus.Error;
				this.mBackgroundProcessReporter.Message = string.Empty;
			}
			else
			{
				this.mBackgroundProcessReporter.Status = BackgroundProcessStatus.Active;
				this.mBackgroundProcessReporter.Message = "Running...";
			}

			this.mBackgroundProcessReporter.CanStart = false;
			this.mBackgroundProcessReporter.CanStop = true;
		}

		/// <summary>
		/// Unsubscribes before Dispose so the status handler, which reads mMaxProxy, is detached.
		/// Setting the field to null afterwards re-arms the lazy start.
		/// </summary>
		void DisposeCurrentProxy()
		{
			if (this.mMaxProxy != null)
			{
				this.mMaxProxy.StatusChanged -= this.OnMaxProxyStatusChangedEventHandler;
				this.mMaxProxy.Dispose();
				this.mMaxProxy = null;
			}
		}
		
		/// <summary>
		/// Setting Disabled stops SendMessageAsync from restarting on its own. The instance can
		/// only come back through the reporter, now startable again, or through a StartNewMax
		/// message.
		/// </summary>
		void StopCurrentInstanceNonLocking()
		{
			this.DisposeCurrentProxy();
			this.Status = MaxIntegrationMessageSenderStatus.Disabled;
			this.mBackgroundProcessReporter.ClearErrors();

			this.mBackgroundProcessReporter.Status = BackgroundProcessStatus.Stopped;
			this.mBackgroundProcessReporter.Message = string.Empty;

			this.mBackgroundProcessReporter.CanStart = true;
			this.mBackgroundProcessReporter.CanStop = false;
		}

		async Task StopCurrentInstanceAsync()
		{
			using (await this.mStartStopMaxLock.AcquireLockAsync().ConfigureAwait(false))
			{
				this.StopCurrentInstanceNonLocking();

				this.mPopupNotificationQueue.PushNotification(
					"3ds Max successfully closed",
					"To setup 3ds Max dedicated instance go to Tools >  Dedicated 3ds Max");
			}
		}

		async Task BackgroundProcessReporterStartMethodCallbackAsync()
		{
			// Returns at once while a start is running instead of waiting for it. The proxy is
			// then checked again under the lock, because another path may have started one in the
			// meantime.
			if (this.mIsStarting3dsMax)
			{
				return;
			}

			using (await this.mStartStopMaxLock.AcquireLockAsync().ConfigureAwait(false))
			{
				if (this.mMaxProxy == null)
				{
					await this.StartMaxProxyCoreAsync(notifyUserOnCancel: false, showDevOptions: false).ConfigureAwait(false);
				}
			}
		}

		async Task BackgroundProcessReporterStopMethodCallbackAsync()
		{
			// Stops only when a proxy exists, so no "closed" popup appears when nothing is
			// running.
			if (this.mMaxProxy != null)
			{
				await this.StopCurrentInstanceAsync().ConfigureAwait(false);
			}
		}

		void HandleError(LocateAndStartMaxProxyResult result)
		{
			this.mBackgroundProcessReporter.Status = BackgroundProcessStatus.Error;

			// Status values other than these three leave the reporter's previous message in place.
			switch (result.StartMaxProcessStatus)
			{
				case StartMaxProcessStatus.UnexpectedError:
					this.mBackgroundProcessReporter.Message = "Unexpected error occured";
					break;

				case StartMaxProcessStatus.MaxExecutableNotFound:
					this.mBackgroundProcessReporter.Message = "3dsMax.exe not found";
					break;

				case StartMaxProcessStatus.InstallationsNotAvailable:
					this.mBackgroundProcessReporter.Message = "3ds Max is not installed";
					break;
			}

			if (result.Exception != null)
			{
				this.mBackgroundProcessReporter.AddError(result.Exception.Message);
			}
		}

		void RaiseStatusChanged()
		{
			// Copied to a local so a handler removed between the null check and the call cannot
			// leave a null delegate to invoke.
			var handlers = this.StatusChanged;
			if (handlers != null)
			{
				handlers(this, EventArgs.Empty);
			}
		}

		void OnStartNewMaxMessageHandler(StartNewMax message)
		{
			// If a start is in progress or an instance is running, the user is offered a Stop
			// button instead of a second start.
			if (this.mIsStarting3dsMax)
			{
				this.mPopupNotificationQueue.PushNotificationWithButton(
					"Starting 3ds Max dedicated instance. This may take some moments.", 
					"Stop",
					true,
					() => 
					{
						this.StopCurrentInstanceAsync();
					});

				return;
			}

			if (this.mMaxProxy != null)
			{
				this.mPopupNotificationQueue.PushNotificationWithButton(
					"3ds Max dedicated instance is running.", 
					"Stop",
					true,
					() => 
					{
						this.StopCurrentInstanceAsync();
					});

				return;
			}

			this.StartNewMaxProxyAsync(message.AddDevOptions);
		}

		/// <summary>
		/// Maps the proxy status onto the reporter. Restarting changes only the message and keeps
		/// the reporter status, and any other proxy status is ignored.
		/// </summary>
		void OnMaxProxyStatusChangedEventHandler(object sender, EventArgs e)
		{
			if (this.mMaxProxy.Status == MaxProxyStatus.Restarting)
			{
				this.mBackgroundProcessReporter.Message = "Restarting...";
				return;
			}

			if (this.mMaxProxy.Status == MaxProxyStatus.Running)
			{
				this.mBackgroundProcessReporter.Status = BackgroundProcessStatus.Active;
				this.mBackgroundProcessReporter.Message = "Running...";
				return;
			}

			if (this.mMaxProxy.Status == MaxProxyStatus.Errored)
			{
				this.mBackgroundProcessReporter.Status = BackgroundProcessStatus.Error;
				this.mBackgroundProcessReporter.Message = string.Empty;
			}
		}
	}
}
