/*
 * Shows a filters tip after an item load finishes, when the loaded items span at least two item
 * types. Start subscribes to repository changes and to the items-supply-ended message, and OnStop
 * removes both using the same message name. A repository change cancels any pending show and hides
 * the tip, so a tip scheduled for one repository is not shown for the next.
 */
using System;

using System.Collections.Generic;
using System.Linq;

using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Tooltips;

namespace Connecter.ViewModels.Tooltips {
    internal class ModelitemsFiltersTooltip : TooltipBase {
        public override UInt16 SettingKey {get{return 4; }}
        private readonly IItemTypeResolver mItemTypeResolver;
        private readonly IMessageMediator mMessageMediator;
        private readonly ICurrentStateService mCurrentState;
        
        public ModelitemsFiltersTooltip(IItemTypeSystem typeSystem, IMessageMediator messageMediator, ICurrentStateService currentState)
            : base()
        {
            mItemTypeResolver = typeSystem.CreateTypeResolver();
            mCurrentState = currentState;
            mMessageMediator = messageMediator;
        }
        
        public override void Start()
        {
            mCurrentState.SelectedRepositoryChanged += OnSelectedRepositoryChangedEventHandler;
            mMessageMediator.RegisterHandler("ItemsSupplyEndedMessage", OnSupplyEndedMessageHandler);
        }
        
        protected override void OnStop()
        {
            mCurrentState.SelectedRepositoryChanged -= OnSelectedRepositoryChangedEventHandler;
            mMessageMediator.UnregisterHandler("ItemsSupplyEndedMessage", OnSupplyEndedMessageHandler);
        }
        
        private void OnSupplyEndedMessageHandler()
        {
            // Fewer than two items cannot hold two types, so the type scan is skipped; a missing
            // repository or container also exits here.
            if (mCurrentState.SelectedRepository == null
            || mCurrentState.CurrentItemsContainer == null
            || mCurrentState.CurrentItemsContainer.Count < 2)
            {
                return;
            }
            
            SetIsVisibleWithDelay(() =>
            {
                // Runs when the delay ends. It collects distinct type IDs and stops at the second
                // one: items of types A, A, B return true on the third item, while all-A items
                // return false.
                var types = new HashSet<ItemTypeID>();
                
                foreach (var itemResult in mCurrentState.CurrentItemsContainer)
                {
                    types.Add(mItemTypeResolver.ResolveTypeID(itemResult.Result));
                    if (types.Count == 2) return true;
                }
                
                return false;
            });
        }
        
        private void OnSelectedRepositoryChangedEventHandler(object sender, SelectedRepositoryChangedEventArgs e)
        {
            CancelSetVisibility();
            Hide();
        }
    }
}
