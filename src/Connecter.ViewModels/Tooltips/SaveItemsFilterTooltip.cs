/*
 * Shows a save-filter tip after the user changes the main filter group while items are loaded and
 * the filters menu is visible. Supply-started and supply-ended messages set mHasSupplyEnded, so
 * the tip is allowed only between an end and the next start. The main filter group is found on the
 * first supply end, and its ActiveFiltersChanged event is hooked once. The first filter change
 * also hooks UIState, after which changes to menu visibility show or hide the tip. OnStop unhooks
 * everything and clears the group.
 */
using System;

using System.ComponentModel;
using System.Linq;

using Connecter.Messaging;
using Connecter.Model;
using Connecter.Tooltips;

namespace Connecter.ViewModels.Tooltips {
    internal class SaveItemsFilterTooltip : TooltipBase {
        public override UInt16 SettingKey {get{return 2; }}
        private readonly UIState mUiState;
        private readonly IMessageMediator mMessageMediator;
        private readonly IItemsFiltersManager mItemsFiltersManager;
        /// <summary>
        /// Becomes true on the first active-filters change; from then on, supply ends and menu
        /// changes can show the tip.
        /// </summary>
        private Boolean mIsHookedtoUiStateChanged;
        private Boolean mHasSupplyEnded;
        private IItemsFiltersPluginGroup mByTypeItemFiltersGroup;
        
        public SaveItemsFilterTooltip(IMessageMediator messageMediator, IItemsFiltersManager iemsFiltersManager)
        {
            mUiState = UIState.Instance;
            mItemsFiltersManager = iemsFiltersManager;
            mMessageMediator = messageMediator;
        }
        
        public override void Start()
        {
            mMessageMediator.RegisterHandler("ItemsSupplyStartedMessage", OnSupplyStartedMessageHandler);
            mMessageMediator.RegisterHandler("ItemsSupplyEndedMessage", OnSupplyEndedMessageHandler);
        }

        protected override void OnStop()
        {
            if (mByTypeItemFiltersGroup != null)
            {
                mByTypeItemFiltersGroup.ActiveFiltersChanged -= OnByTypeFilterGroupActiveFiltersChangedEventHandler;
            }
            mUiState.PropertyChanged -= OnUiStatePropertyChangedEventHandler;
            mMessageMediator.UnregisterHandler("ItemsSupplyStartedMessage", OnSupplyStartedMessageHandler);
            mMessageMediator.UnregisterHandler("ItemsSupplyEndedMessage", OnSupplyEndedMessageHandler);
            // Clearing the group makes the next supply end search for the group and hook it again
            // after a restart.
            mByTypeItemFiltersGroup = null;
        }
        
        private void OnSupplyStartedMessageHandler()
        {
            mHasSupplyEnded = false;
        }
        
        private void OnSupplyEndedMessageHandler()
        {
            mHasSupplyEnded = true;
            
            if (mIsHookedtoUiStateChanged)
            {
                SetIsVisibleWithDelay(() => UIState.Instance.IsItemFiltersMenuVisible);
            }
            
            // The group is looked up only once; later supply ends stop here so
            // ActiveFiltersChanged is not subscribed twice.
            if (mByTypeItemFiltersGroup != null)
            {
                return;
            }
            
            foreach (var filterGroup in mItemsFiltersManager.ItemsFilters)
            {
                var firstPlugin = filterGroup.AllFilters.FirstOrDefault();
                
                // A group counts as the main one when its first filter is of Main type. Groups
                // with no filters are skipped, and only the first match is hooked.
                if (firstPlugin != null
                    && firstPlugin.FilterPluginType == FilterPluginType.Main)
                {
                    mByTypeItemFiltersGroup = filterGroup;
                    mByTypeItemFiltersGroup.ActiveFiltersChanged += OnByTypeFilterGroupActiveFiltersChangedEventHandler;
                    break;
                }
            }
        }
        
        private void OnByTypeFilterGroupActiveFiltersChangedEventHandler(object sender, EventArgs e)
        {
            // mHasSupplyEnded is read when the delay ends, so a new load that starts in between
            // keeps the tip hidden.
            SetIsVisibleWithDelay(() => UIState.Instance.IsItemFiltersMenuVisible && mHasSupplyEnded);
            
            if (!mIsHookedtoUiStateChanged)
            {
                mIsHookedtoUiStateChanged = true;
                mUiState.PropertyChanged += OnUiStatePropertyChangedEventHandler;
            }
        }

        private void OnUiStatePropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(UIState.IsItemFiltersMenuVisible))
            {
                if (UIState.Instance.IsItemFiltersMenuVisible && mHasSupplyEnded)
                {
                    SetIsVisibleWithDelay(() => UIState.Instance.IsItemFiltersMenuVisible && mHasSupplyEnded);
                }
                else
                {
                    Hide();
                }
            }
        }

    }
}
