/*
 * Holds the shared state of one subscription: a TaskCompletionSource whose Task callers await, a
 * string ID generated at construction, and flags for state, disposal on end of work and UI-thread
 * preference. Dispose runs the virtual OnDispose hook, which subclasses override, and then
 * suppresses finalization. The extension method treats Canceled and Canceling as a single check.
 */
using System;
using System.Threading.Tasks;

namespace Connecter.Model
{
	public class SubscriptionBase : IDisposable
	{
		protected TaskCompletionSource<bool> mTCS;
		protected readonly string mID;

		/// <summary>
		/// These fields are volatile, so a thread reading State or the flags sees the latest write
		/// without taking a lock.
		/// </summary>
		protected volatile SubscriptionState mState = SubscriptionState.NotStarted;
		protected volatile bool mDisposeOnEndOfWork = true;
		protected volatile bool mPrefersUIThread = true;

		public string ID
		{
			get { return mID; }
		}

		public SubscriptionState State
		{
			get { return mState; }
		}

		public bool DisposeOnEndOfWork
		{
			get { return mDisposeOnEndOfWork; }
			set
			{
				mDisposeOnEndOfWork = value;
			}
		}

		public bool PrefersUIThread
		{
			get { return mPrefersUIThread; }
			set
			{
				mPrefersUIThread = value;
			}
		}

		public Task Task
		{
			get { return mTCS.Task; }
		}


		public SubscriptionBase()
		{
			mTCS = new TaskCompletionSource<bool>();
			mID = GuidGenerator.NewStringGuid(false);
		}


		public void Dispose()
		{
			OnDispose();
			GC.SuppressFinalize(this);
		}


		protected virtual void OnDispose()
		{
		}

		public override string ToString()
		{
			return base.ToString();
		}
	}


	public static class SubscriptionStateExtensions
	{
	    public static bool IsCanceledOrCanceling(this SubscriptionState state)
	    {
	        return state == SubscriptionState.Canceled || state == SubscriptionState.Canceling;
	    }
	}
}
