using System;
using System.Threading;

namespace Connecter.Model
{
    /// <summary>
    /// This wraps a Progress&lt;T&gt;, so the handler runs on the synchronization context that is
    /// current when the subscription is constructed, or on the thread pool if there is none.
    /// </summary>
    public class Subscription<T>
    {
        private readonly IProgress<T> mProgress;

        /// <summary>
        /// Get the cancellation token.
        /// </summary>
        public CancellationToken CancellationToken { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Subscription{T}"/> class.
        /// </summary>
        /// <param name="handler">Action to invoke when new values are available.</param>
        /// <param name="cancellation">Cancellation token</param>
        public Subscription(Action<T> handler, CancellationToken cancellation)
        {
            // Cancellation is checked again when the callback runs, because a report that was
            // posted before cancellation may only be delivered after it.
            mProgress = new Progress<T>(v =>
                {
                    if (cancellation.IsCancellationRequested)
                    {
                        return;
                    }

                    handler.Invoke(v);
                });

            this.CancellationToken = cancellation;
        }

        /// <summary>
        /// Reports a value to the subscription, posting to the subscription's context and invoking the subscription's handler. 
        /// </summary>
        /// <param name="value">Result to report.</param>
        public void Report(T value)
        {
            // This early check skips posting the report at all once cancellation has been
            // requested.
            if (this.CancellationToken.IsCancellationRequested)
            {
                return;
            }

            mProgress.Report(value);
        }
    }
}
