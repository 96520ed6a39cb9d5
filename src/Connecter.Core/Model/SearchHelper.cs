/*
 * Debounces search requests. A delayed search waits a set time, 0.7 seconds by default, before
 * calling the search callback. Any new request, delayed or immediate, first cancels the pending
 * one. Only one pending delay is tracked, through the token source field, so the latest request
 * wins.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using sybelio.Diagnostics;

namespace Connecter.Model
{
    public class SearchHelper
    {
        private readonly TimeSpan mSearchDelay;
        private readonly Action<string> mOnSearch;
        private CancellationTokenSource mDelayedSearchTokenSource;

        public SearchHelper(Action<string> onSearch) : this(TimeSpan.FromSeconds(0.7), onSearch)
        {
        }

        public SearchHelper(TimeSpan searchDelay, Action<string> onSearch)
        {
            mSearchDelay = searchDelay;
            mOnSearch = onSearch;
        }

        public bool StartImmediateSearch(string searchString)
        {
            CancelDelayedSearch();
            // A null or empty string still cancels any pending search, but runs nothing and
            // returns false.
            if (!string.IsNullOrEmpty(searchString))
            {
                mOnSearch(searchString);
                return true;
            }

            return false;
        }

        public void StartDelayedSearch(string searchString)
        {
            CancelDelayedSearch();

            mDelayedSearchTokenSource = new CancellationTokenSource();

            var cancellation = mDelayedSearchTokenSource.Token;

            // The same token governs the delay and the continuation chain; CancelDelayedSearch
            // cancels it when a newer request arrives.
            Task.Delay(mSearchDelay, cancellation)
                .CaptureContext(cancellation)
                .OnError(ex => Log.Error(ex, "Exception while trying to start search task!"))
                .WhenDone(() => mOnSearch(searchString));
        }

        public void CancelDelayedSearch()
        {
            if (mDelayedSearchTokenSource != null)
            {
                mDelayedSearchTokenSource.Cancel();
                // Clearing the field makes a repeated cancel a no-op, and the next delayed search
                // creates a fresh source.
                mDelayedSearchTokenSource = null;
            }
        }
    }
}
