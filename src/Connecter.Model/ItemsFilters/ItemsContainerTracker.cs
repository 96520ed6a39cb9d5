/*
 * Watches an items container and turns each change into a context that a processing callback
 * handles off the UI thread. The same context then goes to an update callback, which is sent
 * through the dispatcher. Collection changes, optional item-changing and item-changed events, an
 * initial pass over existing items and caller-supplied actions all take the same async lock around
 * both steps. The callbacks and the disposal flag are shared under a plain lock. Dispose unhooks
 * the events, cancels the shared token and drops the callbacks, so new cycles return early and
 * pending updates are skipped.
 */
using System;
using System.Collections.Immutable;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.Threading;
using sybelio.Diagnostics;

namespace Connecter.Model.ItemsFilters
{
    internal class ItemsContainerTracker<T>
    {
        /// <summary>
        /// Read and written only under mLock; once it is true, new cycles return before touching
        /// the callbacks.
        /// </summary>
        private bool            mIsDisposed;
        /// <summary>
        /// Cancelled and then set to null by Dispose.
        /// </summary>
        private CancellationTokenSource mTokenSource;
        /// <summary>
        /// A separate copy of the token, so contexts and in-flight cycles still see the
        /// cancellation after Dispose sets the source to null.
        /// </summary>
        private CancellationToken mCancellation;	
        private readonly object			mLock = new object();
        /// <summary>
        /// Held across both the processing callback and the awaited dispatcher update, so it is not
        /// released until the UI update has run.
        /// </summary>
        private readonly AsyncLock		mAsyncLock = new AsyncLock();
        private readonly IDispatcherService mDispatcher;
        /// <summary>
        /// Nulled by Dispose, so cycles copy it under mLock before calling it.
        /// </summary>
        private Action<ItemsContainerTrackerContext<T>> mOnProcessItems;
        /// <summary>
        /// Receives the same context instance as the processing callback, so it can read Result.
        /// </summary>
        private Action<ItemsContainerTrackerContext<T>> mOnUpdate;
        public IItemsContainer Container { get; private set; }
        public object State { get; private set; }

        public ItemsContainerTracker(
            IDispatcherService dispather,
            IItemsContainer container, 
            Action<ItemsContainerTrackerContext<T>> onProcessItems, 
            Action<ItemsContainerTrackerContext<T>> onUpdate,
            bool trackItemsChanging,
            bool trackItemsChange,
            object state = null)
        {
            mDispatcher = dispather;
            Container = container;
            mOnProcessItems = onProcessItems;
            mOnUpdate = onUpdate;
            State = state;
            // Collection changes are always tracked; the two item-level events are tracked only
            // when the matching flag is set.
            Container.CollectionChanged += OnContainerCollectionChangedEventHandler;

            if (trackItemsChanging)
            {
                Container.ItemChanging += OnContainerItemChangingEventHandler;
            }

            if (trackItemsChange)
            {
                Container.ItemChanged += OnContainerItemChangedEventHandler;
            }

            // The token must exist before ForceProcessItems runs, because the initial context
            // captures mCancellation.
            mTokenSource  = new CancellationTokenSource();
            mCancellation = mTokenSource.Token;

            // Existing items get an initial pass as if they had just been added.
            ForceProcessItems();
        }

        #region TrackerProcessing

        /// <summary>
        /// Forces the tracker processing the collection, it will use all the elements
        /// contained inside the collection
        /// </summary>
        internal void ForceProcessItems()
        {
            // Runs on the thread pool so the constructor returns without enumerating the
            // container; exceptions while taking the snapshot are logged here.
            Task.Run(() =>
            {
                try
                {
                    // An empty container starts no cycle, so the callbacks never see an empty
                    // forced Add.
                    if(Container.Any())
                    {
                        // The items are copied into an array snapshot, and IsProcessingForced is
                        // true so callbacks can tell this pass from a real Add event.
                        ItemsContainerTrackerContext<T> ctx = ItemsContainerTrackerContext<T>.Create(State, NotifyCollectionChangedAction.Add,                            
                            Container.Select( r=> r.Result).ToArray(), mCancellation, true);  
                                     
                        ProcessItemsAsync(ctx);                        
                    }
                }
                catch(Exception ex)
                {
                    Log.Error(ex, "Error while calling ForceProcessItems");
                }
            });
        }

        /// <summary>
        /// Executes the given action inside the lock of the collection
        /// </summary>
        /// <param name="processAction"></param>
        /// <param name="updateAction"></param>
        internal async void ExecuteAction( Action<ItemsContainerTrackerContext<T>> processAction,  Action<ItemsContainerTrackerContext<T>> updateAction)
        {
            lock (mLock)
            {
                // Returns quietly after disposal; the given actions are used instead of the stored
                // callbacks, so nothing needs copying.
                if (mIsDisposed)
                {
                    return;
                }                
            }

            // Cancellation is swallowed silently; any other failure from either action or the
            // dispatch is logged, since an async void method has no caller to observe it.
            try
            {
                //Acquire collection lock
                using (await mAsyncLock.AcquireLockAsync(mCancellation).ConfigureAwait(false))
                {
                    //Process action
                    ItemsContainerTrackerContext<T> ctx = ItemsContainerTrackerContext<T>.Create(State, mCancellation);
                    // A context from the two-argument Create has no Action and empty Items, so
                    // processAction works from State and its own data.
                    processAction(ctx);                   
                    // Setting CancelUpdate in processAction skips the dispatcher step entirely.
                    if (ctx.CancelUpdate)
                    {
                        return;
                    }

                    // Awaited inside the using block, so the async lock stays held until the
                    // update has run on the dispatcher.
                    await mDispatcher.SendWorkAsync(()=>
                    {
                        // Checked again on the dispatcher, because Dispose may have run between
                        // processing and this delegate's turn.
                        if (!mCancellation.IsCancellationRequested)
                        {
                            updateAction(ctx);
                        }
                    }, DispatcherPriority.SystemIdle).ConfigureAwait(false);
                }
            }
            catch(OperationCanceledException)
            { 
            }
            catch (Exception ex) 
            {
                Log.Error(ex, "Error while processing items"); 
            }          
        }

        /// <summary>
        /// Call processItems handler
        /// </summary>
        /// <param name="ctx"></param>
        private async void ProcessItemsAsync(ItemsContainerTrackerContext<T> ctx)
        {
            //Initialize state
            Action<ItemsContainerTrackerContext<T>> onProcessItems;
            Action<ItemsContainerTrackerContext<T> > onUpdate = null;

            //Copy the handlers to avoid exception while cleaning up
            lock (mLock)
            {
                // The copies are taken under mLock, so a concurrent Dispose, which nulls both
                // fields under the same lock, cannot leave this cycle calling a null delegate.
                if (mIsDisposed)
                {
                    return;
                }

                //Copy metadata
                onProcessItems  = mOnProcessItems;                
                onUpdate = mOnUpdate;
            }

            // Same lock, cancel and dispatch sequence as ExecuteAction, using the copied handlers.
            try
            {
                //Acquire collection lock
                using (await mAsyncLock.AcquireLockAsync(mCancellation).ConfigureAwait(false))
                {                    
                    //Process action
                    onProcessItems(ctx);
                    if (ctx.CancelUpdate)
                    {
                        return;
                    }

                    //Send actions to the UI thread to update bindings
                    await mDispatcher.SendWorkAsync(()=>
                    {
                        // If Dispose ran after processing, the update is dropped here.
                        if (!mCancellation.IsCancellationRequested)
                        {
                            onUpdate(ctx);
                        }

                    }, DispatcherPriority.SystemIdle).ConfigureAwait(false);
                }
            }
            catch(OperationCanceledException)
            { 
            }
            catch (Exception ex) 
            {
                Log.Error(ex, "Error while processing items"); 
            }
        }

        #endregion

        #region TrackerCollectionEventHandler

        /// <summary>
        /// Handles the collection changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnContainerCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            //Collection state was changed, we need to update results
            ItemsContainerTrackerContext<T> ctx = null;

            // Add, Remove and Reset build a context; a Replace is processed as its old items
            // removed, then its new items added. A Move changes no membership and builds none.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {         
                // OfType drops any entry that is not a SupplyResult<IBaseItem>, and each remaining
                // entry contributes its Result.
                ctx = ItemsContainerTrackerContext<T>.Create(State, NotifyCollectionChangedAction.Add,
                    e.NewItems.OfType<SupplyResult<IBaseItem>>().Select( r=> r.Result).ToArray(), mCancellation);             
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                ctx = ItemsContainerTrackerContext<T>.Create(State, NotifyCollectionChangedAction.Remove, 
                    e.OldItems.OfType<SupplyResult<IBaseItem>>().Select( r=> r.Result).ToArray() , mCancellation);                
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // A Reset carries no items, so the callback has to rebuild from the container or
                // its own state.
                ctx = ItemsContainerTrackerContext<T>.Create(State, NotifyCollectionChangedAction.Reset, Enumerable.Empty<IBaseItem>(), mCancellation);                
            }
            else if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                // Starts a separate Remove cycle first, then builds the Add context below;
                // replacing A with B yields a Remove cycle with [A] and an Add cycle with [B].
                ProcessItemsAsync(ItemsContainerTrackerContext<T>.Create(State, NotifyCollectionChangedAction.Remove,
                    e.OldItems.OfType<SupplyResult<IBaseItem>>().Select( r=> r.Result).ToArray(), mCancellation));
                ctx = ItemsContainerTrackerContext<T>.Create(State, NotifyCollectionChangedAction.Add,
                    e.NewItems.OfType<SupplyResult<IBaseItem>>().Select( r=> r.Result).ToArray(), mCancellation);
            }

            // A Move leaves ctx null, and nothing is processed.
            if (ctx != null)
            {
                ProcessItemsAsync(ctx);
            }
        }

        /// <summary>
        /// Handles the collection item backing file property change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnContainerItemChangingEventHandler(object sender, ObjectChangeEventArgs<IBaseItem> e)
        {
            // This context carries the event args, with a null Action and empty Items.
            ItemsContainerTrackerContext<T> ctx = ItemsContainerTrackerContext<T>.ForItemChangingEvent(State, e, mCancellation);             
            ProcessItemsAsync(ctx);
        }

        private void OnContainerItemChangedEventHandler(object sender, ObjectChangeEventArgs<IBaseItem> e)
        {
            ItemsContainerTrackerContext<T> ctx = ItemsContainerTrackerContext<T>.ForItemChangedEvent(State, e, mCancellation);
            ProcessItemsAsync(ctx);
        }

        #endregion
		
		/// <summary>
		/// Disposes resources
		/// </summary>
		public void Dispose()
		{
			lock(mLock)
			{
                if (mIsDisposed)
                {
                    return;
                }

                // The flag is set first, so cycles that check it after this point return without
                // using the fields nulled below.
                mIsDisposed = true;
				
				//Unhook events
				Container.CollectionChanged   -= OnContainerCollectionChangedEventHandler;
				// Removing a handler that was never added does nothing in C#, so both item events
				// are unhooked whatever flags the constructor received.
				Container.ItemChanging -= OnContainerItemChangingEventHandler;
				Container.ItemChanged  -= OnContainerItemChangedEventHandler;
				Container = null;

                //Cancel the async queue
                mTokenSource.Cancel();
                // mCancellation still holds the cancelled token, which in-flight cycles and the
                // dispatcher delegates check.
                mTokenSource = null;

				//Reset state
                mOnProcessItems  = null;                
				mOnUpdate = null;			                
			}
		}
    }
}
