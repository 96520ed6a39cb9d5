/*
 * Adapts up to four optional delegates to the progress callbacks for a whole action and for each
 * item in it. Each callback is skipped when its delegate is null, and any exception it throws is
 * swallowed, so a failing listener does not interrupt the work being reported.
 */
using System;

namespace Connecter.Model
{
	public class DelegateActionProgress<T> : IActionProgress<T>
	{
		private readonly Action mOnActionStarted;
		private readonly Action mOnActionFinished;
		private readonly Action<T> mOnActionStartedOn;
		private readonly Action<T> mOnActionFinishedOn;

		/// <summary>
		/// All delegates default to null, so callers name only the callbacks they need.
		/// </summary>
		public DelegateActionProgress(Action onActionStarted = null,
									  Action onActionFinished = null,
									  Action<T> onActionStartedOn = null,
		                              Action<T> onActionFinishedOn = null)
		{
			mOnActionStarted = onActionStarted;
			mOnActionFinished = onActionFinished;

			mOnActionStartedOn = onActionStartedOn;
			mOnActionFinishedOn = onActionFinishedOn;
		}

		public void OnActionStarted()
		{
			if (mOnActionStarted != null)
			{
				try
				{
					mOnActionStarted();
				}
				catch (Exception)
				{
				}
			}
		}

		public void OnActionStartedOn(T item)
		{
			if (mOnActionStartedOn != null)
			{
				try
				{
					mOnActionStartedOn(item);
				}
				catch (Exception)
				{
				}
			}
		}

		public void OnActionFinishedOn(T item)
		{
			if (mOnActionFinishedOn != null)
			{
				try
				{
					mOnActionFinishedOn(item);
				}
				catch (Exception)
				{
				}
			}
		}

		public void OnActionFinished()
		{
			if (mOnActionFinished != null)
			{
				try
				{
					mOnActionFinished();
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
