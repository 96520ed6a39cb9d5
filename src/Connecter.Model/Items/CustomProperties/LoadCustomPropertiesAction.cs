/*
 * Restores custom property definitions and their per-item instances from the workspace database
 * inside one exclusive transaction opened with the Commit option. Definitions are read first and
 * turned into shared or non-shared definition objects. They are loaded into the definitions
 * container and indexed by ID. The instance step relies on that index, so definitions must load
 * before instances. Instance rows are matched to catalogued items by item ID, and each item with
 * rows receives its built instances together with the transaction.
 */
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using sybelio.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Model.Items.CustomProperties
{
    /// <summary>
    /// Loads custom properties from the database and restores them
    /// </summary>
    internal class LoadCustomPropertiesAction
    {
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly ICataloguedItemsContainer mCataloguedItemsContainer;
        private readonly CustomPropertyDefinitionsContainer mCustomPropertyDefinitionsContainer;

        /// <summary>
        /// Set by LoadDefinitionsAsync and read by CreateEntities; it stays null until definitions
        /// load, so building instances before that would throw a NullReferenceException on the
        /// lookup.
        /// </summary>
        private IReadOnlyDictionary<long, ICustomPropertyDefinition> mIdToDefinitionDictionary;

        #region Constructor

        public LoadCustomPropertiesAction(
            ITransactionManager transactionManager,
            IWorkspaceServiceProvider workspaceServiceProvider,
            ICataloguedItemsContainer cataloguedItemsContainer,
            CustomPropertyDefinitionsContainer customPropertyDefinitionsContainer)
        {
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mCataloguedItemsContainer = cataloguedItemsContainer;
            mCustomPropertyDefinitionsContainer = customPropertyDefinitionsContainer;
        }

        #endregion

        #region Execute

        internal async Task ExecuteAsync()
        {
            // Both loads share one exclusive transaction, and their order matters because
            // LoadInstancesAsync resolves definitions through the dictionary that
            // LoadDefinitionsAsync builds.
            await mTransactionManager.ExecuteExclusiveTransactionAsync(TransactionOptions.Commit, async (tx) =>
            {
                await LoadDefinitionsAsync(tx).ConfigureAwait(false);
                await LoadInstancesAsync(tx).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        private async Task LoadDefinitionsAsync(ITransaction tx)
        {
            var entities = await GetDefinitionEntitiesAsync().ConfigureAwait(false);
            var entries = entities.Select(e => CreateDefinition(e)).ToArray();
            mCustomPropertyDefinitionsContainer.Load(entries);
            // The index is built from the container's contents after Load, not from the new
            // entries; duplicate IDs would make ToDictionary throw and abort the whole load.
            mIdToDefinitionDictionary = mCustomPropertyDefinitionsContainer.ToDictionary(d => d.ID);
        }

        private async Task LoadInstancesAsync(ITransaction tx)
        {

            var result = await GetPropertyInstancesAsync().ConfigureAwait(false);
            IEnumerable<CustomPropertyInstanceEntity> entities = result;
            // Each key is an ItemID and each value is the list of instance rows for that item, as
            // the TryGetValue below shows.
            var itemToEntityDictionary = entities.ToDictionaryOfList(e => e.ItemID);
            foreach (BaseItem item in mCataloguedItemsContainer.EnumerateItems())
            {
                List<CustomPropertyInstanceEntity> propertyInstanceEntitiesForItem = null;
                // Items with no rows are skipped and LoadCustomProperties is not called for them;
                // rows whose ItemID matches no catalogued item are never used.
                if (itemToEntityDictionary.TryGetValue(item.ID, out propertyInstanceEntitiesForItem))
                {
                    // The list can be empty if every row for the item was dropped, and
                    // LoadCustomProperties is still called with it.
                    var createdEntities = CreateEntities(propertyInstanceEntitiesForItem);
                    item.LoadCustomProperties(tx, createdEntities);
                }
            }
        }

        private IEnumerable<ICustomPropertyInstance> CreateEntities(List<CustomPropertyInstanceEntity> propertyInstanceEntitiesForItem)
        {
            List<ICustomPropertyInstance> result = new List<ICustomPropertyInstance>();

            foreach (var customPropertyInstanceEntity in propertyInstanceEntitiesForItem)
            {
                ICustomPropertyDefinition definition = null;

                // A row whose definition ID is not in the index is dropped without logging.
                if (mIdToDefinitionDictionary.TryGetValue(customPropertyInstanceEntity.CustomPropertyDefinitionID, out definition))
                {
                    try
                    {
                        // The try covers the Guid conversion, value creation and construction, so
                        // a failure in any of them loses only this one row.
                        result.Add(new CustomPropertyInstance(
                                    customPropertyInstanceEntity.ID,
                                    customPropertyInstanceEntity.Guid.ToGuid(),
                                    definition,
                                    CreateValue(customPropertyInstanceEntity, definition)));
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Error while deserializing property value");
                        continue;
                    }

                }
            }

            return result;
        }

        #endregion

        #region Get Entities

        private Task<IEnumerable<CustomPropertyInstanceEntity>> GetPropertyInstancesAsync()
        {
            // Reads every instance row in the workspace with no filtering; grouping by item
            // happens afterwards in LoadInstancesAsync.
            return mWorkspaceServiceProvider.StartWorkspaceQueryAsync((IWorkspaceQueryContext ctx) =>
            {
                return ctx.CustomPropertyInstancesDataProvider().GetAll();
            });
        }

        private Task<IEnumerable<CustomPropertyDefinitionEntity>> GetDefinitionEntitiesAsync()
        {
            return mWorkspaceServiceProvider.StartWorkspaceQueryAsync((IWorkspaceQueryContext ctx) =>
            {
                return ctx.CustomPropertyDefinitionsDataProvider().GetAll();
            });
        }

        #endregion

        #region Create Objects

        private ICustomPropertyDefinition CreateDefinition(CustomPropertyDefinitionEntity entity)
        {
            switch (entity.Type)
            {
                case CustomPropertyDefinitionType.Shared:
                    // Only shared definitions keep the stored Values list, which CreateValue
                    // searches to resolve an instance's value by ID.
                    return new SharedCustomPropertyDefinition(entity.ID, entity.Guid.ToGuid(), entity.Name, entity.PropertyType, entity.Values);
                case CustomPropertyDefinitionType.NonShared:
                    return new CustomPropertyDefinition(entity.ID, entity.Guid.ToGuid(), entity.Name, entity.PropertyType);
                default:
                    // Any definition type other than Shared or NonShared aborts the whole load,
                    // since this throw is not caught in LoadDefinitionsAsync.
                    throw new NotSupportedException("Definition Type not supported");
            }
        }

        private object CreateValue(CustomPropertyInstanceEntity entity, ICustomPropertyDefinition definition)
        {
            // For a shared definition, a row with SharedCustomPropertyValueID 7 yields the value
            // in sd.Values whose ID is 7, or null if none matches. A row with no ID also gives
            // null. Every other definition parses the row's Value string.
            if (definition is ISharedCustomPropertyDefinition)
            {
                var sd = (ISharedCustomPropertyDefinition)definition;
                if (entity.SharedCustomPropertyValueID.HasValue)
                {
                    var valueID = entity.SharedCustomPropertyValueID;
                    return sd.Values.FirstOrDefault(v => v.ID == valueID.Value);
                }
                return null;
            }
            return definition.CreateValueFromString(entity.Value);
        }

        #endregion

    }
}
