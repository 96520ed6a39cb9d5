/*
 * Supplies a base for providers that compute item display info in the background. Subclasses
 * implement RunCoreAsync and publish results by assigning DisplayInfo, which raises
 * DisplayInfoChanged. RunAsync wraps that work so it never faults: a cancellation ends it silently
 * and other errors are logged. The token given at construction is exposed to subclasses for that
 * cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.UI.Items
{
    public abstract class ItemDisplayInfoProviderBase : IItemDisplayInfoProvider, IDisposable
    {
        private ItemDisplayInfo mDisplayInfo;

        protected readonly CancellationToken mCancellation;

        public ItemDisplayInfoProviderBase(ItemDisplayInfo itemDisplayInfo, CancellationToken cancellation)
        {
            mDisplayInfo = itemDisplayInfo;
            mCancellation = cancellation;
        }

        /// <summary>
        /// Callers can await this without handling exceptions. OperationCanceledException is caught
        /// before the general catch so cancellation is not logged as an error.
        /// </summary>
        public async Task RunAsync()
        {
            try
            {
                await RunCoreAsync().ConfigureAwait(false);
            }
            catch (OperationCanceledException) { }
            catch (Exception error)
            {
                sybelio.Diagnostics.Log.Error(error, "Error while getting item display info");
            }
        }

        protected abstract Task RunCoreAsync();

        public event EventHandler DisplayInfoChanged;

        private void RaiseDisplayInfoChanged()
        {
            DisplayInfoChanged?.Invoke(this, EventArgs.Empty);
        }

        public ItemDisplayInfo DisplayInfo
        {
            get { return mDisplayInfo; }
            // Every assignment raises DisplayInfoChanged, even if the value is unchanged, on
            // whatever thread the subclass assigns from.
            protected set
            {
                mDisplayInfo = value;
                RaiseDisplayInfoChanged();
            }
        }

        protected virtual void OnDispose() { }
        /// <summary>
        /// Only runs the subclass's OnDispose hook; it does not cancel the token or remove event
        /// handlers.
        /// </summary>
        public void Dispose()
        {
            OnDispose();
            GC.SuppressFinalize(this);
        }
    }
}
