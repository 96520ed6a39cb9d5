/*
 * Tracks one supply operation and reports its lifecycle to optional callbacks, while a
 * cancellation token lets the supplier notice a cancel request. The supplier calls OnStartSupply,
 * then OnSupplied per item on the generic subclass, and finishes with OnEndSupply,
 * OnErrorWhileSupplying or OnCanceled; the last two end by calling OnEndSupply themselves. The
 * state, id, completion source and dispose-on-end flag come from SubscriptionBase and are shared
 * by all these methods. A callback that throws is logged and rethrown after the state change, so
 * later steps in that method, such as Dispose, are skipped.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using sybelio.Diagnostics;

namespace Connecter.Model {
    public abstract class SupplySubscription : SubscriptionBase {
        private Action<string> mOnStartSupply;
        private Action<string> mOnEndSupply;
        private Action<string, Exception> mOnErrorWhileSupplying;
        private Action<string> mOnCanceled;

        private CancellationTokenSource mCancellationSource;
        /// <summary>
        /// The token is captured once so the property still returns it after Cancel has disposed
        /// the source.
        /// </summary>
        private CancellationToken mCancellationToken;

        public CancellationToken CancellationToken
        {
            get { return mCancellationToken; }
        }

        protected SupplySubscription(
            Action<string> onStartSupply,
            Action<string> onEndSupply,
            Action<string, Exception> onErrorWhileSupplying,
            Action<string> onCanceled)
        {
            mOnEndSupply = onEndSupply;
            mOnStartSupply = onStartSupply;
            mOnCanceled = onCanceled;
            mOnErrorWhileSupplying = onErrorWhileSupplying;

            mCancellationSource = new CancellationTokenSource();
            mCancellationToken = mCancellationSource.Token;
        }

        public void OnStartSupply()
        {
            if (mState.IsCanceledOrCanceling())
            {
                return;
            }

            // Only Canceled and Canceling block the move to Working, so a call after Finished or
            // Errored changes the state back to Working.
            mState = SubscriptionState.Working;

            if (mOnStartSupply != null)
            {
                try
                {
                    mOnStartSupply(mID);
                }
                catch (Exception x)
                {
                    Log.Error(x, "exception occurred while calling mOnStartSupply");
                    throw;
                }
            }
        }

        public void OnEndSupply()
        {
            // While a cancel is pending, the end signal is ignored completely, with no callback
            // and no dispose, until OnCanceled moves the state to Canceled.
            if (mState == SubscriptionState.Canceling)
            {
                return;
            }

            // Canceled and Errored already completed mTCS in their own handlers, so only a normal
            // end reports success and becomes Finished.
            if (mState != SubscriptionState.Canceled && mState != SubscriptionState.Errored)
            {
                mTCS.SetResult(true);

                mState = SubscriptionState.Finished;
            }

            if (mOnEndSupply != null)
            {
                try
                {
                    mOnEndSupply(mID);
                }
                catch (Exception x)
                {
                    Log.Error(x, "exception occurred while calling mOnEndSupply");
                    throw;
                }
            }

            if (mDisposeOnEndOfWork)
            {
                Dispose();
            }
        }

        public void OnErrorWhileSupplying(Exception x)
        {
            // mTCS is completed and the state set to Errored before OnEndSupply runs, which makes
            // that call skip the success path and only run the end callback and the optional
            // dispose.
            mTCS.SetException(x);
            mState = SubscriptionState.Errored;

            if (mOnErrorWhileSupplying != null)
            {
                var x0 = mTCS.Task.Exception;
                var x1 = x as AggregateException;
                // An AggregateException with exactly one inner exception is unwrapped for logging
                // and the callback, for example a wrapped IOException is reported as the
                // IOException; with two or more inners, or any other type, x is passed as is. mTCS
                // always receives the original x.
                if (x1 != null && x1.InnerExceptions.Count == 1)
                {
                    Log.Error(x1.InnerException);
                    mOnErrorWhileSupplying(mID, x1.InnerException);
                }
                else
                {
                    Log.Error(x);
                    mOnErrorWhileSupplying(mID, x);
                }
            }

            OnEndSupply();
        }

        public void OnCanceled()
        {
            // mTCS is completed and the state set to Canceled without checking the current state
            // first; the Canceled state then lets the following OnEndSupply run its end callback
            // and the optional dispose.
            mTCS.SetCanceled();
            mState = SubscriptionState.Canceled;

            if (mOnCanceled != null)
            {
                try
                {
                    mOnCanceled(mID);
                }
                catch (Exception x)
                {
                    Log.Error(x, "exception occurred while calling OnCanceled");
                    throw;
                }
            }

            OnEndSupply();
        }

        /// <summary>
        /// Cancel only signals the token and moves to Canceling; mTCS stays pending until
        /// OnCanceled is called.
        /// </summary>
        public void Cancel()
        {
            if (mState.IsCanceledOrCanceling())
            {
                return;
            }

            mState = SubscriptionState.Canceling;
            try
            {
                // Cancel runs registered token callbacks, which can throw; any such exception, or
                // one from Dispose, is logged and not rethrown, so the state stays Canceling.
                mCancellationSource.Cancel();
                mCancellationSource.Dispose();
            }
            catch (Exception x)
            {
                Log.Error(x, "Error while cancelling subscription");
            }
        }

        /// <summary>
        /// Clearing the callbacks makes any later lifecycle call skip them through the null checks.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            mOnStartSupply = null;
            mOnEndSupply = null;
            mOnErrorWhileSupplying = null;
            mOnCanceled = null;
        }
    }

    /// <summary>
    /// Adds a typed per-item callback to the lifecycle; only onSupplied is required, every other
    /// callback defaults to null.
    /// </summary>
    public class SupplySubscription<T> : SupplySubscription
    {
        private Action<string, T> mOnSupplied;

        public SupplySubscription(Action<string, T> onSupplied,
                                  Action<string> onStartSupply = null,
                                  Action<string> onEndSupply = null,
                                  Action<string, Exception> onErrorWhileSupplying = null,
                                  Action<string> onCanceled = null)
            : base(
                onStartSupply: onStartSupply,
                onEndSupply: onEndSupply,
                onErrorWhileSupplying: onErrorWhileSupplying,
                onCanceled: onCanceled)
        {
            mOnSupplied = onSupplied;
        }

        public void OnSupplied(T supplied)
        {
            // Items arriving after a cancel request are dropped without reaching the callback;
            // other states, including Finished, still forward them.
            if (mState.IsCanceledOrCanceling())
            {
                return;
            }

            if (mOnSupplied != null)
            {
                try
                {
                    mOnSupplied(mID, supplied);
                }
                catch (Exception x)
                {
                    Log.Error(x, "exception occurred while calling mOnSupplied");
                    throw;
                }
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            mOnSupplied = null;
        }
    }
}
