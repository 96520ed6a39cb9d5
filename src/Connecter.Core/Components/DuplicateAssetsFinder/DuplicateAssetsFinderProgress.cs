/*
 * Holds a cancellation token source and a progress reporter for one duplicate search. Report sends
 * each match through Progress<T>, which runs the handler on the synchronization context captured
 * at construction, or on the thread pool if there was none. Cancel signals the token exposed by
 * CancellationToken. Dispose does its work only once, under mLock; a failure while setting mEvent
 * is logged rather than thrown.
 */
using System;
using System.Threading;

using sybelio.Diagnostics;

namespace Connecter.Components.DuplicateAssetsFinder
{
	public class DuplicateAssetsFinderProgress : IDuplicateAssetsFinderProgress, IDisposable
	{
		#region Fields

		private bool mIsDisposed = false;

		private readonly object mLock = new object();

		private readonly ManualResetEventSlim mEvent;

		private readonly IProgress<DuplicateAssetsMatch> mProgress;

		private readonly CancellationTokenSource mTokenSource;
		#endregion

		#region Properties

		public CancellationToken CancellationToken
		{
			get { return mTokenSource.Token; }
		}
		#endregion

		#region Constructors

		public DuplicateAssetsFinderProgress(Action<DuplicateAssetsMatch> progressHandler)
		{
			mTokenSource = new CancellationTokenSource();
			mProgress = new Progress<DuplicateAssetsMatch>(progressHandler);
			mEvent = new ManualResetEventSlim(initialState: true);
		}

		#endregion

		#region Methods

		public void Report(DuplicateAssetsMatch match)
		{
			mProgress.Report(match);
		}

		public void Cancel()
		{
			mTokenSource.Cancel();
		}

		public void Dispose()
		{
			lock(mLock)
			{
				if(mIsDisposed)
				{
					return;
				}

				mIsDisposed = true;

				ReleaseLock();
			}
		}

		private void ReleaseLock()
		{
			try
			{
				mEvent.Set();
			}
			catch(Exception ex)
			{
				Log.Error(ex, "Error while trying to release lock");
			}
		}
		#endregion
	}
}
