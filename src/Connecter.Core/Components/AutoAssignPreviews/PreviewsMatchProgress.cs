/*
 * Links a running preview-matching job with its controls: the worker reports matches, checks for a
 * pause request and observes cancellation, while the other side pauses, resumes or cancels.
 * Pausing works through a manual-reset event that starts signaled; PauseIfRequested blocks the
 * worker while the event is reset. Reports go through Progress<T>, which posts OnProgressReported
 * to the synchronization context captured when the object is built.
 */
using sybelio.Diagnostics;
using System;
using System.Threading;

namespace Connecter.Components.AutoAssignPreviews
{
	public class PreviewsMatchProgress : IPreviewsMatchProgress
	{
		//members
		private readonly Action<IItemsPreviewsMatch> mProgressHandler;
		private readonly ManualResetEventSlim mEvent;
		private readonly IProgress<IItemsPreviewsMatch> mProgress;

		/// <remarks>
		/// A token source used to cancel the auto-assigning process.
		/// </remarks>
		public CancellationTokenSource CancellationTokenSource { get; private set; }

		/// <remarks>
		/// The token of the CancellationTokenSource.
		/// </remarks>
		public CancellationToken CancellationToken { get; private set; }

		//properties
		private bool mIsPaused;
		public bool IsPaused
		{
			get { return mIsPaused; }
			private set
			{
				if (mIsPaused == value)
					return;

				mIsPaused = value;
				OnIsPausedChanged();
			}
		}

		//event handlers
		protected virtual void OnIsPausedChanged()
		{ }

		//locks
		private readonly object mLock = new object();
		private bool mIsDisposed;


		//constructors
		protected PreviewsMatchProgress()
		{
			mEvent = new ManualResetEventSlim(true);
			mProgress = new Progress<IItemsPreviewsMatch>(OnProgressReported);
			CancellationTokenSource = new CancellationTokenSource();
			CancellationToken = CancellationTokenSource.Token;
		}

		public PreviewsMatchProgress(Action<IItemsPreviewsMatch> progressHandler)
			: this()
		{
			mProgressHandler = progressHandler;
		}

		//methods
		public bool Pause()
		{
			lock (mLock)
			{
				if (IsPaused || mIsDisposed)
					return false;

				try
				{
					// Resetting the event makes the next PauseIfRequested call block until
					// Continue or Dispose sets it again.
					mEvent.Reset();
					IsPaused = true;
					return true;
				}
				catch (Exception ex)
				{
					Log.Error(ex, @"Error while trying to pause the auto-assign previews");
				}

				//fallback
				IsPaused = false;
				return false;
			}
		}

		public void PauseIfRequested()
		{
			ManualResetEventSlim wait;
			CancellationToken ct;

			// The references are read under the lock, but the wait happens outside it, so Continue
			// and Dispose can still take the lock and set the event.
			lock (mLock)
			{
				if (mIsDisposed)
					return;

				wait = mEvent;
				ct = CancellationTokenSource.Token;
			}

			// Once the token is canceled, this throws OperationCanceledException whether paused or
			// not. Otherwise it returns at once unless the event is reset.
			wait.Wait(ct);
		}

		public void Continue()
		{
			lock (mLock)
			{
				if (IsPaused == false || mIsDisposed)
					return;

				ReleaseLock();

				IsPaused = false;
			}
		}

		public void Report(IItemsPreviewsMatch match)
		{
			mProgress.Report(match);
		}

		public void Cancel()
		{
			CancellationTokenSource.Cancel();
		}

		protected virtual void OnProgressReported(IItemsPreviewsMatch match)
		{
			if (mProgressHandler != null)
				mProgressHandler(match);
		}

		private void ReleaseLock()
		{
			try
			{
				mEvent.Set();
			}
			catch (Exception ex)
			{
				Log.Error(ex, @"Error while trying to release lock");
			}
		}

		public void Dispose()
		{
			lock (mLock)
			{
				if (mIsDisposed)
					return;

				// Marking the object disposed and setting the event releases any worker still
				// blocked. After that, Pause returns false and Continue and PauseIfRequested do
				// nothing.
				mIsDisposed = true;
				IsPaused = false;
				ReleaseLock();
			}
		}
	}
}
