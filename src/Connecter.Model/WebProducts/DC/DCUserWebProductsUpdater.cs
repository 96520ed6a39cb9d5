/*
 * Keeps one user's web product list in sync with the web service in the background. Start queues
 * an initial download of the user's products; on success it fills mUserProducts, starts a timer
 * that calls UpdateProductsAsync every interval, and runs a first update at once. On failure it
 * retries after one interval. Each update first deletes stored products that repeat an IDOnWeb,
 * then fetches and saves new products and updates resources, moving mConnectionState between Open
 * and Lost. Callbacks are posted to the dispatcher and skipped once Stop has run; Stop cancels the
 * token, drops the callbacks and queues cleanup of the list and the timer.
 */
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.Model.WebProducts.DC;
using sybelio.api.Rest.DC;
using sybelio.Diagnostics;
using Connecter.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Connecter.DataAccess;
using System.Collections;
using Timer = System.Timers.Timer;

namespace Connecter.Model.WebProducts.DC
{
    internal class DCUserWebProductsUpdater
    {
        /// <summary>
        /// Closed before Start and after Stop's cleanup. Lost follows a failed initial download or
        /// a WebException while Open. Lost is what makes the lost callback fire once per outage and
        /// the restored callback fire when a later attempt succeeds.
        /// </summary>
        enum ConnectionState
        {
            Open, Closed, Lost
        }

        /// <summary>
        /// Set only by Stop and never reset, so a stopped updater cannot be restarted; Start,
        /// UpdateProductsAsync and the On* helpers all return early once it is set.
        /// </summary>
        private bool mIsStopped;

        /// <summary>
        /// Used as the timer period and as the retry delay after a failed initial download, both in
        /// milliseconds.
        /// </summary>
        private readonly int mUpdatesInterval;
        private readonly IDispatcherService mDispatcher;
        private readonly IDCWebProductsServiceProvider mDCWebProductsServiceProvider;
        private readonly IWebProductsWorkspaceServiceProvider mWebProductsWorkspaceServiceProvider;
        private readonly DCWebProductsUpdatesHelper mDCWebProductsUpdatesHelper;
        private readonly LimitedConcurrencyLevelTaskFactory mTaskFactory;

        private Action mOnConnectionRestored;
        private Action<Exception> mOnConnectionLost;
        private Action<IEnumerable<IWebProduct>> mOnNewProductsAvailable;

        private readonly User mUser;
        /// <summary>
        /// Products known to this updater: filled by the initial download and by
        /// OnNewProductsAvailable, pruned by RemoveDuplicateProducs, and cleared during Stop.
        /// </summary>
        private readonly List<WebProduct> mUserProducts;
        private readonly CancellationTokenSource mTokenSource;
        private readonly CancellationToken mCancellationToken;

        private ConnectionState mConnectionState;

        /// <summary>
        /// Created only after a successful initial download, so it stays null while retries are
        /// pending and is set back to null by Stop.
        /// </summary>
        private Timer mProductUpdatesTimer;

        public DCUserWebProductsUpdater(IUser user, IDcRestAPI dcRestApi, IDispatcherService dispatcher, IDCWebProductsCache productsCache, IDCWebProductsServiceProvider dCWebProductsServiceProvider, IWebProductsWorkspaceServiceProvider webProductsWorkspaceServiceProvider, 
            int updatesInterval, Action<IEnumerable<IWebProduct>> onNewProductsAvailable, Action onConnectionRestored, Action<Exception> onConnectionLost)
        {
            // The cast throws InvalidCastException for any IUser that is not a User.
            mUser = (User)user;
            mUpdatesInterval = updatesInterval;
            mUserProducts = new List<WebProduct>();
            mDispatcher = dispatcher;
            mWebProductsWorkspaceServiceProvider = webProductsWorkspaceServiceProvider;
            mDCWebProductsServiceProvider = dCWebProductsServiceProvider;
            mDCWebProductsUpdatesHelper = new DCWebProductsUpdatesHelper(dcRestApi, productsCache, dCWebProductsServiceProvider, webProductsWorkspaceServiceProvider);
            mConnectionState = ConnectionState.Closed;
            mTaskFactory = new LimitedConcurrencyLevelTaskFactory(1);
            mTokenSource = new CancellationTokenSource();
            mCancellationToken = mTokenSource.Token;

            mOnNewProductsAvailable = onNewProductsAvailable;
            mOnConnectionRestored = onConnectionRestored;
            mOnConnectionLost = onConnectionLost;
        }

        public void Start()
        {
            if (mIsStopped)
            {
                Log.Debug("Cannot start product udpates checks! The object is stopped!");
                return;
            }

            mTaskFactory.StartNew(() =>
            {
                mCancellationToken.ThrowIfCancellationRequested();
                // Records whether the previous attempt failed. The restored callback then fires
                // only when a retry succeeds, and the lost callback fires only on the first
                // failure in a run of failures.
                var wasLost = mConnectionState == ConnectionState.Lost;
                mConnectionState = ConnectionState.Open;
                try
                {
                    // .Result blocks this queued task until the download finishes; a failed
                    // download surfaces here as an AggregateException and is handled by the catch
                    // below.
                    var userProducts = mDCWebProductsServiceProvider.GetOrDownloadUserProductsAsync(mUser, mCancellationToken).Result;

                    mCancellationToken.ThrowIfCancellationRequested();
                    mUserProducts.AddRange(userProducts.Cast<WebProduct>());
                }
                catch (Exception ex)
                {
                    // On cancellation the exception is rethrown, so no error is logged and no
                    // retry is scheduled.
                    if (mCancellationToken.IsCancellationRequested)
                    {
                        throw;
                    }

                    Log.Error(ex, "Initial download of user products failed!");
                    mConnectionState = ConnectionState.Lost;
                    if (!wasLost)
                    {
                        OnConnectionLost(ex);
                    }

                    // Tries the initial load again after one interval; Start does nothing once stopped.
                    Task.Delay(mUpdatesInterval).ContinueWith(t => Start());
                    return;
                }

                if (wasLost)
                {
                    OnConnectionRestored();
                }

                mProductUpdatesTimer = new Timer(mUpdatesInterval);
                mProductUpdatesTimer.Elapsed += OnTimerElapsedEventHandler;
                mProductUpdatesTimer.Start();

                // Runs the first check immediately instead of waiting one full interval for the
                // timer.
                UpdateProductsAsync();
            }, mCancellationToken);
        }

        public void Stop()
        {
            if (mIsStopped)
            {
                return;
            }

            // Set before anything else, so calls arriving after this point return early.
            mIsStopped = true;

            mTokenSource.Cancel();
            mTokenSource.Dispose();

            // The callbacks are dropped at once, so the owner's handlers are not called after Stop
            // even if work is still queued.
            mOnNewProductsAvailable = null;
            mOnConnectionLost = null;
            mOnConnectionRestored = null;

            // Cleanup is queued through the same task factory as the updates rather than run
            // inline.
            mTaskFactory.StartNew(() =>
            {
                mUserProducts.Clear();
                mConnectionState = ConnectionState.Closed;

                if (mProductUpdatesTimer != null)
                {
                    mProductUpdatesTimer.Elapsed -= OnTimerElapsedEventHandler;
                    mProductUpdatesTimer.Stop();
                    mProductUpdatesTimer.Close();
                    mProductUpdatesTimer = null;
                }
            });
        }

        private void UpdateProductsAsync()
        {
            if (mIsStopped)
            {
                return;
            }

            var updateTask = mTaskFactory.StartNew(() =>
            {
                RemoveDuplicateProducs();
                UpdateProducts();
            }, mCancellationToken);

            // Only faults are logged. UpdateProducts handles only WebException, so any other
            // exception from the update ends up here and leaves the connection state unchanged.
            updateTask.ContinueWith(t =>
            {
                Log.Error(t.Exception, "Check for product updates failed!");
            }, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
        }

        /// <summary>
        /// Orders the user's stored products by ID and keeps the first product for each IDOnWeb.
        /// For example, IDs 5, 9 and 12 with IDOnWeb 100, 100 and 200 keep 5 and 12 and delete 9.
        /// </summary>
        private void RemoveDuplicateProducs()
        {
            List<Product> productsToRemove = new List<Product>();

            var productsIds = new HashSet<long>();
            var orderedUserProducts = mUser.Products.OrderBy(p => p.ID).ToList();

            for (int i = 0; i < orderedUserProducts.Count; i++)
            {
                var product = orderedUserProducts[i];

                if (productsIds.Contains(product.IDOnWeb))
                {
                    productsToRemove.Add(product);
                }
                else
                {
                    productsIds.Add(product.IDOnWeb);
                }
            }

            if (productsToRemove.Any())
            {
                // All duplicates are attached, deleted and saved in one workspace command, which
                // returns their local IDs.
                var ids = mWebProductsWorkspaceServiceProvider.StartWorkspaceCommand(cmdContext =>
                {
                    var productsDataProvider = cmdContext.GetDataProviderFor<Product>();

                    var idsd = new HashSet<long>();
                    foreach (var productToRemove in productsToRemove)
                    {
                        idsd.Add(productToRemove.ID);

                        productsDataProvider.Attach(productToRemove);
                        productsDataProvider.Delete(productToRemove);
                    }

                    cmdContext.SaveChanges();
                    return idsd;
                });

                // Matching WebProducts are taken from mUserProducts by ID. ToArray copies them
                // first, so the list is not changed while it is being enumerated.
                var productsToBeRemoved = mUserProducts.Where(u => ids.Contains(u.ID)).ToArray();
                foreach (var productToBeRemoved in productsToBeRemoved)
                {
                    mUserProducts.Remove(productToBeRemoved);
                }
            }

        }

        /// <summary>
        /// Works on a snapshot of mUserProducts and passes the wrapped products to the helper. Any
        /// new products are reported, which also appends them to mUserProducts, and are added to
        /// the snapshot so their resources are updated in the same pass.
        /// </summary>
        private void UpdateProducts()
        {
            mCancellationToken.ThrowIfCancellationRequested();

            try
            {
                // Copy of list of the current user products - set up the current state
                var oldProducts = new List<WebProduct>(mUserProducts);
                var oldUmProducts = oldProducts.Select(p => p.WrappedProduct).ToList();

                var newProducts = mDCWebProductsUpdatesHelper.GetAndSaveNewUserProducts(mUser, oldUmProducts, mCancellationToken);
                if (newProducts.Any())
                {
                    OnNewProductsAvailable(newProducts);
                    oldProducts.AddRange(newProducts.Cast<WebProduct>());
                }

                mDCWebProductsUpdatesHelper.UpdateProductsResources(oldProducts, mCancellationToken);
                mCancellationToken.ThrowIfCancellationRequested();

                // A full pass that succeeds after a WebException ends the outage and notifies the
                // owner.
                if (mConnectionState == ConnectionState.Lost)
                {
                    mConnectionState = ConnectionState.Open;
                    OnConnectionRestored();
                }

                oldProducts.Clear();
                oldUmProducts.Clear();

                oldUmProducts = null;
                oldProducts = null;
            }
            catch (WebException ex)
            {
                // Only the Open-to-Lost change logs and notifies; further failures while already
                // Lost return quietly until a pass succeeds.
                if (mConnectionState == ConnectionState.Open)
                {
                    mConnectionState = ConnectionState.Lost;
                    Log.Error(ex, "Error occurred while checking for updates connection was lost!");
                    OnConnectionLost(ex);
                }
                return;
            }
        }

        private void OnConnectionRestored()
        {
            if (mIsStopped)
            {
                return;
            }

            // The token is checked again inside the dispatched action because Stop can run between
            // posting and execution.
            mDispatcher.BeginInvoke(() =>
            {
                if (!mCancellationToken.IsCancellationRequested)
                {
                    mOnConnectionRestored();
                }
            });
        }

        private void OnConnectionLost(Exception ex)
        {
            if (mIsStopped)
            {
                return;
            }

            mDispatcher.BeginInvoke(() =>
            {
                if(!mCancellationToken.IsCancellationRequested)
                {
                    mOnConnectionLost(ex);
                }
            });
        }

        private void OnNewProductsAvailable(IEnumerable<IWebProduct> products)
        {
            if (mIsStopped)
            {
                return;
            }

            var newProducts = products.Cast<WebProduct>();
            // The list is updated on the calling task, before the callback is posted.
            mUserProducts.AddRange(newProducts);

            mDispatcher.BeginInvoke(() =>
            {
                if(!mCancellationToken.IsCancellationRequested)
                {
                    mOnNewProductsAvailable(products);
                }
            });
        }

        /// <summary>
        /// Runs on a timer thread and only queues an update; UpdateProductsAsync itself returns
        /// early once stopped.
        /// </summary>
        private void OnTimerElapsedEventHandler(object sender, ElapsedEventArgs e)
        {
            UpdateProductsAsync();
        }
    }
}
