/*
 * Base for actions that fill one ItemsContainer, hand it to a subscription and track the run in
 * State. SupplyItems replays the already filled container when the last run completed and no
 * global filter change has been seen. Otherwise it resets the container and starts a fresh run,
 * which the subclass carries out in OnSupplyItems. The subclass finishes each run through
 * EndSupply, CancelSupply or SupplyError; these set State, notify the subscription, re-enable
 * container tasks and raise SupplyEnded. Between runs, the constructor's handlers flag global
 * filter changes and add or remove items whose extension changes, until Dispose detaches them
 * once.
 */
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using sybelio;
using sybelio.IO;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Model
{
    public abstract class ItemsSupplyActionBase : IItemsSupplyAction
    {
        #region - constructor: init object -

        /// <summary>
        /// The container is created once and is only cleared, never replaced, so subscribers keep
        /// the same instance across runs. The subscriptions made here last until Dispose.
        /// </summary>
        public ItemsSupplyActionBase(IItemTypeSystem typeSystem, ISettingsManager settingsManager)
        {
            mTypeSystem = typeSystem;
            mSettingsManager = settingsManager;
            State = ItemsSupplyActionState.None;
            mItemsContainer = new ItemsContainer();
            mItemsContainerTasksManager = new ItemsContainerTasksManager(mItemsContainer);
            mItemsContainer.ItemChanged += OnItemChangedEventHandler;
            mTypeSystem.GlobalFileTypesListChanged += OnGlobalFileTypesChangedEventHandler;
            mSettingsManager.SettingChanged += OnSettingsManagerSettingChangedEventHandler;
            MessageBus.RegisterEventHandler<ItemExtensionChanged>(OnItemExtensionChangedDomainEventHandler);
        }

        #endregion

        #region - IItemsSupplyAction -

        public void Initialize()
        {
            OnInitialize();
        }

        #region - Suppy Items / Supply Events -

        public void SupplyItems(SupplySubscription<IItemsContainer> subscription)
        {
            // && binds tighter than ||, so this reads as (may replay when completed and is
            // completed) or (may replay when faulted and is faulted). With the default properties,
            // only a Completed run is replayed.
            if (CanSupplyContainerIfCompleted && IsCompleted
                || CanSupplyContainerIfFauled && IsFaulted)
            {
                // A global file-type change or a matching setting change makes the stored items
                // stale, so the code falls through to a full reset and resupply.
                if (!mHasChangesInGlobalFiltersChanged)
                {
                    State = ItemsSupplyActionState.ReSupplying;
                    RaiseSupplyStartedEvent();
                    subscription.OnStartSupply();
                    // The stored container is delivered after a 5 ms delay rather than during this
                    // call. A cancellation during the delay, or one seen once the delay completes,
                    // ends the run as Cancelled without delivering the container.
                    Task.Delay(5, subscription.CancellationToken)
                        .CaptureContext()
                        .OnCanceled(() =>
                        {
                            subscription.OnCanceled();
                            State = ItemsSupplyActionState.Cancelled;
                        })
                        .WhenDone(() =>
                        {
                            if (subscription.CancellationToken.IsCancellationRequested)
                            {
                                State = ItemsSupplyActionState.Cancelled;
                                subscription.OnCanceled();
                            }
                            else
                            {
                                subscription.OnSupplied(mItemsContainer);
                                subscription.OnEndSupply();
                                RaiseSupplyEndedEvent();
                                State = ItemsSupplyActionState.Completed;
                                // This path does not go through SupplyFinished, so
                                // OnSupplyFinished does not run again; subclasses react through
                                // OnItemsSuppliesWhenCompleted instead.
                                OnItemsSuppliesWhenCompleted();
                            }
                        });
                    return;
                }
            }
            // Reset clears State, the filter flag and the container, so a new run never mixes with
            // items from the last one.
            Reset();
            StartSupply(subscription);
            OnSupplyItems(subscription);
        }

        public abstract bool CanSupplyItems(ICurrentStateService stateService);

        protected abstract void OnSupplyItems(SupplySubscription<IItemsContainer> subscription);

        #region - Subviews -

        protected void StartSupply(SupplySubscription<IItemsContainer> subscription)
        {
            State = ItemsSupplyActionState.Supplying;
            subscription.OnStartSupply();
            // Container tasks stay off until SupplyFinished turns them back on, which the three
            // finishing paths (EndSupply, CancelSupply, SupplyError) do.
            mItemsContainerTasksManager.EnableTasks = false;
            // The empty container is handed over before any item is added, so the subscriber sees
            // items as the subclass adds them.
            subscription.OnSupplied(mItemsContainer);
            OnStartSupply(subscription);
            RaiseSupplyStartedEvent();
        }

        protected virtual void OnStartSupply(SupplySubscription<IItemsContainer> subscription)
        { }

        protected void CancelSupply(SupplySubscription<IItemsContainer> subscription)
        {
            // State is set before the subscription is notified, so handlers that read State
            // already see Cancelled. SupplyError and EndSupply follow the same order.
            State = ItemsSupplyActionState.Cancelled;
            subscription.OnCanceled();
            OnCancelSupply(subscription);
            SupplyFinished(subscription);
            RaiseSupplyEndedEvent();
        }

        protected virtual void OnCancelSupply(SupplySubscription<IItemsContainer> subscription)
        { }

        protected void SupplyError(Exception ex, SupplySubscription<IItemsContainer> subscription)
        {
            State = ItemsSupplyActionState.Faulted;
            subscription.OnErrorWhileSupplying(ex);
            OnSupplyError(ex);
            SupplyFinished(subscription);
            RaiseSupplyEndedEvent();
        }

        protected virtual void OnSupplyError(Exception ex)
        { }

        protected void EndSupply(SupplySubscription<IItemsContainer> subscription)
        {
            // A cancellation that arrives after the subclass's work is reported as cancelled,
            // never as completed.
            if (subscription.CancellationToken.IsCancellationRequested)
            {
                CancelSupply(subscription);
                return;
            }

            State = ItemsSupplyActionState.Completed;
            subscription.OnEndSupply();
            OnEndSupply();
            SupplyFinished(subscription);
            RaiseSupplyEndedEvent();
        }

        protected virtual void OnEndSupply()
        { }

        private void SupplyFinished(SupplySubscription<IItemsContainer> subscription)
        {
            mItemsContainerTasksManager.EnableTasks = true;
            OnSupplyFinished();
        }

        protected virtual void OnSupplyFinished()
        { }

        protected virtual void OnItemsSuppliesWhenCompleted()
        { }

        #endregion

        #endregion

        #region - Supply Events -

        /// <summary>
        /// Starts as None. It becomes Supplying or ReSupplying when a run starts and ends as
        /// Completed, Cancelled or Faulted; Reset returns it to None.
        /// </summary>
        public ItemsSupplyActionState State
        {
            get;
            private set;
        }

        public bool IsSupplying => State == ItemsSupplyActionState.Supplying;

        public bool IsCancelled => State == ItemsSupplyActionState.Cancelled;

        public bool IsCompleted => State == ItemsSupplyActionState.Completed;

        public bool IsFaulted => State == ItemsSupplyActionState.Faulted;

        public event EventHandler SupplyStarted;

        public event EventHandler SupplyEnded;

        private void RaiseSupplyEndedEvent()
        {
            SupplyEnded?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseSupplyStartedEvent()
        {
            SupplyStarted?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region - Reset -

        protected void Reset()
        {
            State = ItemsSupplyActionState.None;
            mHasChangesInGlobalFiltersChanged = false;
            mItemsContainer.Clear();
            OnReset();
        }

        protected virtual void OnReset()
        { }

        #endregion

        #region - Dispose -

        public void Dispose()
        {
            // The flag turns repeated calls into no-ops, so the handlers are unsubscribed and the
            // tasks manager is disposed only once.
            if (mIsDisposed)
                return;

            mIsDisposed = true;
            // type system
            mTypeSystem.GlobalFileTypesListChanged -= OnGlobalFileTypesChangedEventHandler;
            // settings-manager
            mSettingsManager.SettingChanged -= OnSettingsManagerSettingChangedEventHandler;
            // container
            mItemsContainer.Clear();
            // The container is cleared before its tasks manager is disposed, and both happen
            // before OnDispose lets the subclass detach its own handlers.
            mItemsContainerTasksManager.Dispose();
            mItemsContainer.ItemChanged -= OnItemChangedEventHandler;
            // domain-events
            MessageBus.UnregisterEventHandler<ItemExtensionChanged>(OnItemExtensionChangedDomainEventHandler);
            // children
            OnDispose();
            GC.SuppressFinalize(this);
        }

        #endregion

        #endregion

        #region - private -

        private bool mIsDisposed;
        /// <summary>
        /// Set by the type-system and settings handlers and cleared only by Reset. While it is set,
        /// SupplyItems will not replay the stored container.
        /// </summary>
        private bool mHasChangesInGlobalFiltersChanged;
        protected readonly IItemTypeSystem mTypeSystem;
        protected readonly ISettingsManager mSettingsManager;
        protected readonly ItemsContainer mItemsContainer;
        protected readonly ItemsContainerTasksManager mItemsContainerTasksManager;

        #region - Settings -

        private void OnGlobalFileTypesChangedEventHandler(object sender, EventArgs e)
        {
            mHasChangesInGlobalFiltersChanged = true;
        }

        private void OnSettingsManagerSettingChangedEventHandler(object sender, SettingChangedEventArgs e)
        {
            // A setting change whose value is 16 is treated the same as a change of the global
            // file types list.
            if (e.Value == 16)
                mHasChangesInGlobalFiltersChanged = true;
        }

        #endregion

        #region - ItemsContainer -

        private void OnItemChangedEventHandler(object sender, ObjectChangeEventArgs<IBaseItem> e)
        {
            OnItemChanged(e.Object, e.PropertyName);
        }

        private void OnItemExtensionChangedDomainEventHandler(ItemExtensionChanged evnt)
        {
            IBaseItem item = evnt.Item;
            // Support is decided when the event arrives, outside the queued task, so the task acts
            // on the item's support at that moment.
            bool remove = !mTypeSystem.IsSupported(item);

            mItemsContainerTasksManager.StartContainerTask((container, ct) =>
            {
                if (remove)
                {
                    // Membership is checked first, so OnRemovingItem is called only for items that
                    // are actually in the container.
                    if (container.Contains(item))
                    {
                        OnRemovingItem(item);
                        mItemsContainer.Remove(item);
                    }
                }
                else
                {
                    if (!mItemsContainer.Contains(item))
                    {
                        ItemSupplyResult result = null;
                        // The subclass decides whether a newly supported item belongs. When
                        // TryCreateResult returns false, nothing is added and OnAddingItem is not
                        // called.
                        if (TryCreateResult(item, out result))
                        {
                            OnAddingItem(item);
                            mItemsContainer.Add(result);
                        }
                    }
                }

            }, "Error while modifying ItemsContainer!");
        }

        protected abstract bool TryCreateResult(IBaseItem item, out ItemSupplyResult result);

        protected virtual void OnAddingItem(IBaseItem item)
        { }

        protected virtual void OnRemovingItem(IBaseItem item)
        { }

        protected virtual void OnItemChanged(IBaseItem item, string propertyName)
        { }

        #endregion

        protected virtual void OnInitialize()
        { }

        #region - Caching -

        /// <summary>
        /// Default true: a completed run may be handed out again without reloading.
        /// </summary>
        protected virtual bool CanSupplyContainerIfCompleted
        {
            get { return true; }
        }

        /// <summary>
        /// Default false: after a fault, SupplyItems always starts a fresh run unless a subclass
        /// overrides this.
        /// </summary>
        protected virtual bool CanSupplyContainerIfFauled
        {
            get { return false; }
        }

        #endregion

        protected virtual void OnDispose()
        { }

        #endregion

        #region - IItemsSupplyAction -

        public virtual bool DisposeIfFauled
        {
            get { return true; }
        }

        #endregion
    }
}
