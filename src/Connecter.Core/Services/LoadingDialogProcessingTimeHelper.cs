/*
 * Appends an elapsed-time counter to a loading dialog's message while the dialog is loading.
 * AttachTo queues work on the dialog that starts the timer at once if loading is already under way
 * and subscribes to state changes. Start then rewrites the message every half second until the
 * StoppedLoading state clears the running flag. Each helper runs only once, because later attach
 * or start calls return early.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Threading;
using sybelio;
using sybelio.Diagnostics;

namespace Connecter.Services
{
	public class LoadingDialogProcessingTimeHelper
	{
		private ILoadingDialog mLoadingDialog;
		private string mOriginalMessage;
		private string mTimestampFormat;
		private Stopwatch mStopwatch;
		private bool mIsAttached;
		private bool mHasStarted;
		/// <summary>
		/// Volatile because Stop runs from the state-change handler while the loop reads the flag
		/// on thread-pool continuations after ConfigureAwait(false).
		/// </summary>
		private volatile bool mIsRunning;

		public LoadingDialogProcessingTimeHelper(string oridinalMessage, LoadingDialogProcessingTimeHelperOptions options)
		{
			mOriginalMessage = oridinalMessage;
			mTimestampFormat = GetTimeSpanformat(options);
		}

		public void AttachTo(ILoadingDialog loadingDialog)
		{
			if (mIsAttached)
			{
				return;
			}

			mIsAttached = true;

			mLoadingDialog = loadingDialog;
			mLoadingDialog.SendWorkAsync(() =>
			                             {
				                             // A dialog that has already stopped is left alone, so
				                             // no timer starts and no handler is attached.
				                             if (mLoadingDialog.LoadingState != LoadingDialogLoadingState.StoppedLoading)
				                             {
					                             if (mLoadingDialog.LoadingState == LoadingDialogLoadingState.Loading)
					                             {
						                             Start();
					                             }

					                             mLoadingDialog.LoadingStateChanged
					                                           +=
						                             OnLoadingDialogStateChangedEventHandler;
				                             }
			                             },
			                             DispatcherPriority.Normal);
		}

		public async void Start()
		{
			if (mHasStarted)
			{
				return;
			}

			mHasStarted = true;

			try
			{
				mStopwatch = new Stopwatch();
				mStopwatch.Start();
				mIsRunning = true;

				while (mIsRunning)
				{
					// The first message appears only after half a second; for example, after 75
					// seconds with ShowHours off it reads "message: 01:15".
					await Task.Delay(TimeSpan.FromSeconds(0.5)).ConfigureAwait(false);
					await mLoadingDialog.UpdateLoadingMessageAsync(GetMessage()).ConfigureAwait(false);
				}
			}
			catch (Exception exc)
			{
				Log.Error(exc, "Error while showing message with timer");
			}
			finally
			{
				if (mStopwatch != null && mStopwatch.IsRunning)
				{
					mStopwatch.Stop();
				}

				// The dialog reference is dropped when the loop ends, so this helper cannot reach
				// the dialog again.
				mLoadingDialog = null;
			}
		}

		private void Stop()
		{
			mIsRunning = false;
		}

		private string GetTimeSpanformat(LoadingDialogProcessingTimeHelperOptions options)
		{
			if (!options.ShowHours)
			{
				// The colons are escaped because TimeSpan custom formats accept them as literals
				// only when escaped.
				return "mm\\:ss";
			}
			else
			{
				return "hh\\:mm\\:ss";
			}
		}

		private void OnLoadingDialogStateChangedEventHandler(object sender,
		                                                     SingleValueEventArgs<LoadingDialogLoadingState> e)
		{
			if (e.Value == LoadingDialogLoadingState.Loading)
			{
				Start();
			}
			else if (e.Value == LoadingDialogLoadingState.StoppedLoading)
			{
				mLoadingDialog.LoadingStateChanged -= OnLoadingDialogStateChangedEventHandler;
				Stop();
			}
		}

		private string GetMessage()
		{
			return string.Format("{0}: {1}",
			                     mOriginalMessage,
			                     mStopwatch.Elapsed.ToString(mTimestampFormat));
		}
	}
}
