/*
 * Base for tooltips that track their own visibility and can change it after a one-second delay.
 * Every real visibility change runs the OnIsVisibleChanged hook first and then raises
 * IsVisibleChanged. TryShow lets ShowRequest subscribers and the CanShow override veto a show.
 * Delayed changes share one lazily created cancellation source, which Stop cancels and discards
 * before it runs OnStop and raises Finished.
 */
using sybelio.Diagnostics;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Tooltips
{
    public abstract class TooltipBase : ITooltip
    {
        public static readonly TimeSpan Delay = TimeSpan.FromSeconds(1);

        public event EventHandler Finished;
        public event EventHandler IsVisibleChanged;
        public event EventHandler<ShowRequestEventArgs> ShowRequest;

        public abstract ushort SettingKey { get; }

        private CancellationTokenSource mTokenSource;
        /// <summary>
        /// Created on first use and recreated after CancelSetVisibility nulls it, so delays started
        /// after a Stop get a fresh, uncancelled token.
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

        private bool mIsVisible;
        public bool IsVisible
        {
            get { return mIsVisible; }
            private set
            {
                // Setting the same value does nothing, so the hook and event fire only on real
                // changes, with the hook running before subscribers hear of it.
                if (mIsVisible == value)
                {
                    return;
                }

                mIsVisible = value;
                OnIsVisibleChanged();
                RaiseIsVisibleChanged();
            }
        }

        public bool IsAlreadyViewed { get; private set; }

        public void Stop()
        {
            // Stop does not hide the tooltip; it only cancels pending delayed changes before the
            // hook and Finished run.
            CancelSetVisibility();
            OnStop();
            RaiseFinished();
        }

        public abstract void Start();

        public void MarkAsAlreadyViewed()
        {
            IsAlreadyViewed = true;
        }

        protected void Show()
        {
            IsVisible = true;
        }

        protected bool TryShow()
        {
            // Short-circuits: when the tooltip is already visible, no ShowRequest is raised and
            // CanShow is not called.
            if (!IsVisible && RaiseCanShowRequest() && CanShow())
            {
                IsVisible = true;
                return true;
            }

            return false;
        }

        protected bool Hide()
        {
            if (IsVisible)
            {
                IsVisible = false;
                return true;
            }

            return false;
        }

        protected virtual void OnStop()
        { }

        protected virtual bool CanShow()
        {
            return true;
        }

        private bool RaiseCanShowRequest()
        {
            EventHandler<ShowRequestEventArgs> handler = ShowRequest;

            if (handler != null)
            {
                // All handlers share one args object that starts at true, so the value left after
                // the last handler decides. With no subscribers, showing is allowed.
                var args = new ShowRequestEventArgs { CanShow = true };

                handler(this, args);

                return args.CanShow;
            }
            else
            {
                return true;
            }
        }

        private void RaiseFinished()
        {
            EventHandler handler = Finished;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void RaiseIsVisibleChanged()
        {
            EventHandler handler = IsVisibleChanged;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected void TryShowWithDelay()
        {
            // The predicate is always true, so after the delay this tries to show, still subject
            // to the vetoes in TryShow.
            SetIsVisibleWithDelay(() => true);
        }

        protected async void SetIsVisibleWithDelay(Func<bool> isVisible)
        {
            try
            {
                // The token is read before the await, so a later CancelSetVisibility, which
                // cancels this source, still reaches this call.
                CancellationToken cancellationToken = TokenSource.Token;

                // ConfigureAwait(true) resumes on the captured context, so the visibility change
                // and its events run where the call began.
                await Task.Delay(Delay, cancellationToken).ConfigureAwait(true);

                // Guards against cancellation that arrives after the delay finished but before
                // this continuation ran.
                if (!cancellationToken.IsCancellationRequested)
                {
                    if (isVisible())
                    {
                        TryShow();
                    }
                    else
                    {
                        Hide();
                    }
                }
            }
            catch (OperationCanceledException)
            { }
            catch (Exception ex)
            {
                // The method is async void, so an exception not caught here would go to the
                // synchronization context. It is logged instead, while cancellation is ignored as
                // the normal stop path.
                LogErrorWhileSettingVisibility(ex);
            }
        }

        protected async void SetIsVisibleWithDelay(Func<CancellationToken, Task<bool>> isVisibleAsync)
        {
            try
            {
                CancellationToken cancellationToken = TokenSource.Token;

                await Task.Delay(Delay, cancellationToken).ConfigureAwait(true);

                if (!cancellationToken.IsCancellationRequested)
                {
                    bool isVisible = await isVisibleAsync(cancellationToken).ConfigureAwait(true);

                    // Checked again because cancellation can happen while the async predicate
                    // runs.
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        if (isVisible)
                        {
                            TryShow();
                        }
                        else
                        {
                            Hide();
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            { }
            catch (Exception ex)
            {
                LogErrorWhileSettingVisibility(ex);
            }
        }

        protected void CancelSetVisibility()
        {
            if (mTokenSource != null)
            {
                // Cancelling before disposing makes a pending delay end with
                // OperationCanceledException, which both delayed setters swallow.
                mTokenSource.Cancel();
                mTokenSource.Dispose();
                mTokenSource = null;
            }
        }

        private static void LogErrorWhileSettingVisibility(Exception ex)
        {
            // Logging runs on a pool thread, so it does not block the caller.
            Task.Run(() => Log.Error(ex, "Error while setting filter visibility"));
        }

        protected virtual void OnIsVisibleChanged()
        {

        }
    }
}
