/*
 * Base for view models tied to a window. It exposes show and hide requests and virtual hooks for
 * window life-cycle events; by default closing is allowed. Hide and show calls are counted so that
 * nested hides need matching shows.
 */
namespace Connecter.ViewModels
{
	public abstract class WindowAwareViewModelBase : CloseRequestViewModelBase, IWindowAwareViewModel
	{
		readonly ViewModelRequest mShowWindowRequest;
		public IViewModelRequest ShowWindowRequest
		{
			get { return mShowWindowRequest; }
		}

		readonly ViewModelRequest mHideWindowRequest;
		public IViewModelRequest HideWindowRequest
		{
			get { return mHideWindowRequest; }
		}

		/// <summary>
		/// Counts nested HideWindow calls. Hide, Hide gives 2 and one hide request; Show gives 1
		/// and nothing; a second Show gives 0 and a show request.
		/// </summary>
		int mHideRequestsCount;

		public WindowAwareViewModelBase()
		{
			mShowWindowRequest = new ViewModelRequest(this);
			mHideWindowRequest = new ViewModelRequest(this);
		}

		public virtual void OnWindowOpened()
		{
		}

		public virtual bool OnWindowClosing()
		{
			return true;
		}

		public virtual void OnWindowClosed()
		{
		}

		public virtual void OnWindowActivated()
		{
		}

		public virtual void OnWindowDeactivated()
		{
		}

		public void HideWindow()
		{
			mHideRequestsCount++;

			if (mHideRequestsCount == 1)
			{
				RaiseHideWindowRequest();
			}
		}

		public void ShowWindow()
		{
			// The count never drops below zero, so ShowWindow with no pending hides still raises a
			// show request.
			if (mHideRequestsCount > 0)
			{
				mHideRequestsCount--;
			}

			if (mHideRequestsCount == 0)
			{
				RaiseShowWindowRequest();
			}
		}

		protected void RaiseShowWindowRequest()
		{
			mShowWindowRequest.Raise();
		}

		protected void RaiseHideWindowRequest()
		{
			mHideWindowRequest.Raise();
		}
	}
}
