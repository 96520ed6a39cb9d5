/*
 * Base for tooltips whose visibility changes after a one-second delay. Stop cancels any pending
 * change, then calls OnStop. Turning visibility on first raises ShowRequest, and a handler can
 * veto it; each accepted change calls OnIsVisibleChanged before raising IsVisibleChanged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.ViewModels.Tooltips
{
	abstract class TooltipBase : ITooltip
	{
		public abstract ushort SettingKey { get; }

		private CancellationTokenSource mTokenSource;

		/// <summary>
		/// Created lazily, so a new source exists after CancelSetVisibility disposes the old one
		/// and clears the field.
		/// </summary>
		protected CancellationTokenSource TokenSource
		{
			get
			{
				if (mTokenSource == null)
				{
					mTokenSource = new CancellationTokenSource();
				}
				return mTokenSource;
			}
		}

		public abstract void Start();

		private bool mIsVisible;
		public bool IsVisible
		{
			get { return mIsVisible; }
			protected set
			{
				if (mIsVisible == value)
				{
					return;
				}
				// Only showing can be vetoed; hiding is never blocked.
				if (value && !CanShow())
				{
					return;
				}
				mIsVisible = value;
				OnIsVisibleChanged();
				RaiseIsVisibleChanged();
			}
		}
		public event EventHandler IsVisibleChanged;
		public event EventHandler<ShowRequestEventArgs> ShowRequest;

		public void Stop()
		{
			CancelSetVisibility();
			OnStop();
		}

		protected virtual void OnStop()
		{
		}

		bool CanShow()
		{
			var showRequest = ShowRequest;
			if (showRequest != null)
			{
				// One args object is shared by all handlers, so the last handler to write CanShow
				// decides.
				var args = new ShowRequestEventArgs() { CanShow = true };
				showRequest(this, args);
				return args.CanShow;
			}
			return true;
		}

		public static readonly TimeSpan Delay = TimeSpan.FromSeconds(1);

		void RaiseIsVisibleChanged()
		{
			var rais = IsVisibleChanged;
			if (rais != null)
			{
				rais(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// The isVisible callback runs only after the delay, so it reads state as it is then.
		/// </summary>
		protected void SetIsVisibleWithDelay(Func<bool> isVisible)
		{
			var token = TokenSource.Token;
			Task.Delay(Delay, token)
				.CaptureContext(token)
				.WhenDone(() => IsVisible = isVisible());
		}

		protected void CancelSetVisibility()
		{
			if (mTokenSource != null)
			{
				mTokenSource.Cancel();
				mTokenSource.Dispose();
				mTokenSource = null;
			}
		}

		protected virtual void OnIsVisibleChanged()
		{
		}
	}

	interface ITooltip
	{
		ushort SettingKey { get; }
		bool IsVisible { get; }
		event EventHandler IsVisibleChanged;
		event EventHandler<ShowRequestEventArgs> ShowRequest;
		void Start();
		void Stop();
	}

	class ShowRequestEventArgs
	{
		public bool CanShow { get; set; }
	}
}
