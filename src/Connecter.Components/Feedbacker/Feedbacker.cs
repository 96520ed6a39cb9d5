/*
 * Shared MEF part that launches an external feedback application for an issue report, for a crash
 * report, or when an "OpenFeedbackerMessage" arrives through the mediator. Each open first checks
 * the tracked process and starts a new one only when none is tracked or the tracked one has
 * exited. OpenFeedbackerAction writes the data file and starts the process. ProcessResult keeps
 * the process only while it runs, and the Exited handler clears and disposes it. The field is
 * volatile because Exited is raised on a different thread from the one that opens.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using sybelio.Diagnostics;
using sybelio.IO;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Extensibility.Integration;
using Connecter.Teamwork;

namespace Connecter.Components.Feedbacker
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IFeedbacker))]
	class Feedbacker : IFeedbacker
	{
		private readonly IFileSystem mFileSystem;
		private readonly ISettingsManager mSettingsManager;
		private readonly ITeamworkModuleState mTeamworkModuleState;
		private readonly IEnumerable<IIntegrationPluginDescriptor> mIntegrationDescriptors;
		private readonly DirectoryPath mComponentDirectoryPath;

		private volatile System.Diagnostics.Process mFeedbackerProcess;

		[ImportingConstructor]
		public Feedbacker(
			IFileSystem fileSystem, 
			ISettingsManager settingsManager, 
			IMessageMediator messageMediator, 
			ITeamworkModuleState teamworkModuleState,
			[ImportMany]
			IEnumerable<IIntegrationPluginDescriptor> integrationDescriptors)
		{
			mFileSystem = fileSystem;
			mSettingsManager = settingsManager;
			mTeamworkModuleState = teamworkModuleState;
			mIntegrationDescriptors = integrationDescriptors;

			messageMediator.RegisterHandler("OpenFeedbackerMessage", OnOpenFeedbackerMessageHandler);

			// Resolved once and passed on as the directory that receives the data file and that
			// the application is pointed at.
			mComponentDirectoryPath = mSettingsManager.GetComponentDirectory(FeedbackerSettings.ComponentName);
		}

		public void Open()
		{
			OpenFeedbacker(FeedbackType.IssueReport);
		}

		public void OpenForCrashReport()
		{
			OpenFeedbacker(FeedbackType.Crash);
		}

		private void OpenFeedbacker(FeedbackType feedbackType)
		{
			if (!CanOpenFeedbacker())
			{
				return;
			}

			EnsureOldFeedbackerIsDiposed();

			var action = new OpenFeedbackerAction(mFileSystem, mSettingsManager, mTeamworkModuleState, 
				mIntegrationDescriptors, new OpenFeedbackerActionParams(feedbackType, mComponentDirectoryPath));
			OpenFeedbackerAppResult appResult = action.Execute();
			ProcessResult(appResult);
		}

		private bool CanOpenFeedbacker()
		{
			bool canOpen = false;

			try
			{
				// Copying to a local makes the null check and the HasExited read use the same
				// instance, even if the Exited handler clears the field in between.
				System.Diagnostics.Process feedbackerProcess = mFeedbackerProcess;
				canOpen = (feedbackerProcess == null || feedbackerProcess.HasExited);
			}
			catch(Exception e)
			{
				var ex = e;
				// If the process state cannot be read, opening is allowed anyway. The error is
				// logged on a separate task so the caller is not held up.
				Task.Run(() => Log.Error(ex, "Error while checking feedbacker process"));

				canOpen = true;
			}

			return canOpen;
		}

		private void EnsureOldFeedbackerIsDiposed()
		{
			try
			{
				System.Diagnostics.Process oldProcess = mFeedbackerProcess;
				// Disposes the previously tracked process object before a new one is started.
				oldProcess?.Dispose();
			}
			catch (Exception e)
			{
				Log.Error(e, "Error while opening disposing feedbacker");
			}
		}

		private void ProcessResult(OpenFeedbackerAppResult result)
		{
			if (result.HasFailed)
			{
				Task.Run(() => Log.Error(result.Exception, "Error while opening feedbacker"));
				return;
			}

			// A process that has already exited is not tracked, so it never blocks the next open.
			if (!result.FeedbackerProcess.HasExited)
			{
				mFeedbackerProcess = result.FeedbackerProcess;
				mFeedbackerProcess.Exited += OnFeedbackerProcessExitedEventHandler;
			}
		}

		private void OnFeedbackerProcessExitedEventHandler(object sender, EventArgs e)
		{
			try
			{
				// The field is cleared first, so a new open is allowed even if unsubscribing or
				// disposing throws.
				mFeedbackerProcess = null;

				var process = (System.Diagnostics.Process)sender;
				process.Exited -= OnFeedbackerProcessExitedEventHandler;
				process.Dispose();
			}
			catch(Exception ex)
			{
				Log.Error(ex, "Error while handling feedbacker app exited event");
			}
		}

		private void OnOpenFeedbackerMessageHandler()
		{
			Open();
		}
	}
}
