/*
 * Presents one dynamic items filter plugin and its entries for binding. IsVisible mirrors the
 * plugin's IsEnabled, IsActive activates or deactivates the plugin, and Entries holds an
 * ItemMetadataFilterEntryViewModel for each plugin entry. Plugin events are handled by passing the
 * work to the dispatcher service's application-idle callback, where entry view models are created
 * or disposed and the Entries array is replaced. Entry activation changes are relayed up to
 * ItemMetadataFiltersMainViewModel, and disposal unsubscribes from the plugin and disposes every
 * entry view model.
 */
namespace Connecter.ViewModels
{
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;

    using Connecter.Model;
    using Connecter.Services;

    internal class ItemMetadataFilterViewModel : BaseViewModel
    {
        /// <summary>
        /// Filters start collapsed; mIsVisible is seeded from the plugin in the constructor.
        /// </summary>
        private bool mIsCollapsed = true;
        private bool mIsActive;
        private bool mIsVisible;

        public ItemMetadataFilterViewModel(ItemMetadataFiltersMainViewModel parent, IDynamicItemsFilterPlugin filter)
        {
            Parent = parent;
            Filter = filter;
            mIsVisible = filter.IsEnabled;
            // Initial entries are sorted by OrderingPriority, so priorities 3, 1, 2 give the order
            // 1, 2, 3. Entries added later are appended at the end without re-sorting.
            Entries = Filter.DynamicEntries.OrderBy(d => d.OrderingPriority).Select(d => new ItemMetadataFilterEntryViewModel(this, d)).ToArray();

            Filter.PropertyChanged += OnFilterPropertyChangedEventHandler;
            Filter.EntriesChanged += OnFilterEntriesChangedEventHandler;
            Filter.ActiveEntriesChanged += OnActiveEntriesChangedEventHandler;
        }

        internal ItemMetadataFiltersMainViewModel Parent { get; private set; }

        internal IDynamicItemsFilterPlugin Filter { get; private set; }

        internal IDispatcherService DispatcherService
        {
            get { return Parent.DispatcherService; }
        }

        public string Name
        {
            get { return Filter.DisplayName; }
        }

        public bool IsCollapsed
        {
            get
            {
                return mIsCollapsed;
            }

            set
            {
                if (mIsCollapsed == value)
                {
                    return;
                }

                mIsCollapsed = value;
                OnPropertyChanged("IsCollapsed");
            }
        }

        /// <summary>
        /// Entries is a plain array, not an observable collection, so every change replaces the
        /// array and raises the Entries notification so bindings pick up the new one.
        /// </summary>
        public IEnumerable<ItemMetadataFilterEntryViewModel> Entries { get; private set; }

        public bool IsActive
        {
            get
            {
                return mIsActive;
            }

            set
            {
                if (mIsActive == value)
                {
                    return;
                }

                mIsActive = value;
                OnPropertyChanged("IsActive");
                OnIsActiveChanged();
            }
        }

        public bool IsVisible
        {
            get
            {
                return mIsVisible;
            }

            set
            {
                if (mIsVisible == value)
                {
                    return;
                }

                mIsVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        internal void OnEntryIsActiveChanged(ItemMetadataFilterEntryViewModel entryVM)
        {
            // Called by an entry view model after its own Activate or Deactivate; it only forwards
            // to the main view model.
            Parent.OnEntryIsActiveChanged(entryVM);
        }

        private void OnActiveEntriesChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        private void OnFilterEntriesChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are handled; other actions such as Replace or Reset leave
            // Entries unchanged. The event args are captured by the closure and read when the idle
            // callback runs.
            DispatcherService.OnApplicationIdle(
                () =>
                    {
                        if (e.Action == NotifyCollectionChangedAction.Add)
                        {
                            var newEntries = new List<ItemMetadataFilterEntryViewModel>();
                            foreach (IDynamicFilterPluginEntry filterEntry in e.NewItems)
                            {
                                newEntries.Add(new ItemMetadataFilterEntryViewModel(this, filterEntry));
                            }

                            Entries = Entries.Concat(newEntries).ToArray();
                            OnPropertyChanged("Entries");
                        }
                        else if (e.Action == NotifyCollectionChangedAction.Remove)
                        {
                            var removedElements = new List<ItemMetadataFilterEntryViewModel>();
                            foreach (IDynamicFilterPluginEntry item in e.OldItems)
                            {
                                // The interface-typed == compares references, so a view model
                                // matches only when it wraps that exact entry object; an old item
                                // with no matching view model is skipped.
                                var vm = Entries.Cast<ItemMetadataFilterEntryViewModel>().FirstOrDefault(i => i.Entry == item);
                                if (vm != null)
                                {
                                    // Disposing the entry view model unsubscribes it from its
                                    // plugin entry before it is dropped from the array.
                                    vm.Dispose();
                                    removedElements.Add(vm);
                                }
                            }

                            Entries = Entries.Except(removedElements).ToArray();
                            OnPropertyChanged("Entries");
                        }
                    });
        }

        private void OnFilterPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsEnabled")
            {
                DispatcherService.OnApplicationIdle(
                    () =>
                        {
                            IsVisible = Filter.IsEnabled;
                        });
            }
        }

        private void OnIsActiveChanged()
        {
            // Unlike the entry view model, no guard is used here, and the plugin's own active
            // state is never copied back into IsActive.
            if (IsActive)
            {
                Filter.Activate();
            }
            else
            {
                Filter.Deactivate();
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            Filter.PropertyChanged -= OnFilterPropertyChangedEventHandler;
            Filter.EntriesChanged -= OnFilterEntriesChangedEventHandler;
            Filter.ActiveEntriesChanged -= OnActiveEntriesChangedEventHandler;

            // Each entry view model is disposed so that its own subscription to its plugin entry
            // is released.
            foreach (var entryVM in Entries)
            {
                entryVM.Dispose();
            }
        }
    }
}
