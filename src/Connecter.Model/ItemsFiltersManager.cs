/*
 * Shared MEF service that exposes the imported filter groups and view filters. It restores the
 * groups' active states from settings once the application reports it is fully initialized, and
 * writes them back when the application is shutting down. Both steps run from message handlers
 * registered in the constructor, and each logs any exception instead of passing it on.
 */
using Connecter.Messaging;
using sybelio.Diagnostics;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;

namespace Connecter.Model
{
   [Export(typeof(IItemsFiltersManager))]
   [PartCreationPolicy(CreationPolicy.Shared)]
   class ItemsFiltersManager : IItemsFiltersManager
   {
      public IEnumerable<IItemsFiltersPluginGroup> ItemsFilters
      {
         get { return mItemsFilters; }
      }
      public IEnumerable<IItemsViewFilterPlugin> ItemsViewFilters
      {
         get { return mItemsViewFilters; }
      }

      [ImportingConstructor]
      public ItemsFiltersManager(
         Connecter.ISettingsManager settingsManager,
         IMessageMediator messageMediator,
         [ImportMany] IEnumerable<IItemsFiltersPluginGroup> itemsFilters,
         [ImportMany] IEnumerable<IItemsViewFilterPlugin> itemViewFilters)
      {
         mSettingsManager = settingsManager;
         // ToImmutableArray copies the imported sequences once, so the exposed lists stay fixed
         // after construction.
         mItemsFilters = itemsFilters.ToImmutableArray();
         mItemsViewFilters = itemViewFilters.ToImmutableArray();

         messageMediator.RegisterHandler("ApplicationFullyInitializedMessage", OnApplicationFullyInitializedMessageHandler);
         messageMediator.RegisterHandler("ApplicationIsShuttingDownMessage", OnApplicationIsShuttingDownMessageHandler);
      }

      void SaveItemsFiltersState()
      {
         // All group states are stored as one serialized string in the settings.
         mSettingsManager.LastActiveItemsFilters = ItemsFilterStateSerializer.Serialize(mItemsFilters.GetStates());
      }

      void LoadAvailableItemsFilters()
      {
         var lastActiveItemsFiltersAsJson = mSettingsManager.LastActiveItemsFilters;
         // An empty or missing setting leaves every group unchanged; default filters are activated
         // only when a stored value deserializes to no states.
         if(lastActiveItemsFiltersAsJson.IsNullOrEmpty())
         {
            return;
         }
         var deserializedFiltersStates = ItemsFilterStateSerializer.Deserialize(lastActiveItemsFiltersAsJson);

         if (deserializedFiltersStates.Any())
         {
            mItemsFilters.SetStates(deserializedFiltersStates);
         }
         else
         {
            foreach (var filter in mItemsFilters)
            {
               filter.ActivateDefaultFilters();
            }
         }
      }

      void OnApplicationFullyInitializedMessageHandler()
      {
         try
         {
            LoadAvailableItemsFilters();
         }
         catch (System.Exception e)
         {
            Log.Error(e, "Error while loading items filters states on app initialize");
         }
      }

      void OnApplicationIsShuttingDownMessageHandler()
      {
         try
         {
            SaveItemsFiltersState();
         }
         catch (System.Exception e)
         {
            Log.Error(e, "Exception while saving items filters on application shutting down");
         }
      }

      ISettingsManager mSettingsManager;
      ImmutableArray<IItemsFiltersPluginGroup> mItemsFilters; 
      ImmutableArray<IItemsViewFilterPlugin> mItemsViewFilters;
   }
}
