/*
 * View model for a secondary dynamic filter, labelled with the plugin's display name. It starts
 * hidden and becomes visible only after the plugin raises EntriesChanged while it has at least one
 * entry. The subscription is removed on dispose.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Connecter.Model;
using Connecter.Services;
using sybelio.Collections;

namespace Connecter.ViewModels
{
    internal class OtherItemsFilterViewModel : DynamicItemsFilterViewModelBase
    {
        public OtherItemsFilterViewModel(IDynamicItemsFilterPlugin filter, ItemsFiltersViewModelBase containingVM)
            : base(filter, containingVM)
        {
            // Stays hidden even if the plugin already has entries, until the first EntriesChanged
            // event.
            IsVisible = false;
            DisplayName = Filter.DisplayName;
            filter.EntriesChanged += OnEntriesChangedEventHandler;
        }

        private void OnEntriesChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsVisible = DynamicFilter.DynamicEntries.Any();
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            DynamicFilter.EntriesChanged -= OnEntriesChangedEventHandler;
        }
    }
}
