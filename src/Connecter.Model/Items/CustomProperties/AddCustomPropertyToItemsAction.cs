/*
 * Adds one custom property instance to each item in the given set, all inside one exclusive
 * transaction that commits. First, any items not yet catalogued get an entity from a workspace
 * command, and are then catalogued in the transaction with that entity's ID, Guid, description and
 * rating. Next, a single value is chosen: the supplied one, or the definition's default when it is
 * null. A second workspace command creates and adds one property instance entity per item. Those
 * entities are then matched back to their items by item ID and attached through the transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.CustomProperties
{
    internal class AddCustomPropertyToItemsAction
    {
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly AddCustomPropertyToItemsActionParams mParams;

        public AddCustomPropertyToItemsAction( ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider,
                                               AddCustomPropertyToItemsActionParams prms )
        {
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mParams = prms;
        }

        public async Task ExecuteAsync()
        {
            // Cataloguing, value selection, entity creation and attachment all share this one
            // transaction object, and they run in this order.
            await mTransactionManager.ExecuteExclusiveTransactionAsync( TransactionOptions.Commit, async tx =>
            {
                await CatalogueItemsIfNecessaryAsync( tx ).ConfigureAwait( false );

                // The value is resolved once, so every item receives the same value.
                object valueToUse = GetValueToUse();

                // The workspace command fills this list and the next step reads it, so the
                // entity-creation step must finish before attachment.
                var propertyInstances = new List<CustomPropertyInstanceEntity>();
                await AddPropertiesInWorkspaceAsync( valueToUse, propertyInstances ).ConfigureAwait( false );

                AddPropertiesToItems( tx, propertyInstances, valueToUse );
            } );
        }

        private void AddPropertiesToItems(ITransaction tx, IEnumerable<CustomPropertyInstanceEntity> propertyInstanceEntities, object value )
        {
            foreach ( BaseItem item in mParams.Items )
            {
                // Entities are found by item ID. An item with no matching entity is skipped. If
                // the same item appears twice, both copies get the first entity created for that
                // ID.
                CustomPropertyInstanceEntity propEntity = propertyInstanceEntities.FirstOrDefault( i => i.ItemID == item.ID );

                if (propEntity is null) 
                    continue;

                item.AddCustomProperty( tx, new CustomPropertyInstance( propEntity.ID, propEntity.Guid.ToGuid(), mParams.Definition, value ) );
            }
        }

        private async Task AddPropertiesInWorkspaceAsync( object valueToUse, List<CustomPropertyInstanceEntity> propertyInstances )
        {
            // One entity is created per entry in Items, in that order, and the entities are saved
            // under SaveChanges.
            await mWorkspaceServiceProvider.StartWorkspaceCommandAsync( WorkspaceCommandOptions.SaveChanges, ctx =>
            {
                foreach ( BaseItem item in mParams.Items )
                {
                    CustomPropertyInstanceEntity propEntity = AddPropertyToItemInWorkspaceAsync( ctx, item, valueToUse );
                    propertyInstances.Add( propEntity );
                }
            } );
        }

        private async Task CatalogueItemsIfNecessaryAsync( ITransaction tx )
        {
            // If every item is already catalogued, the method returns without starting a workspace
            // command.
            BaseItem[] nonCataloguedItems = mParams.Items.Where( i => !i.IsCatalogued ).ToArray();
            if ( nonCataloguedItems.IsEmpty() )
                return;

            // The item and entity pairs are returned from the command so that cataloguing can run
            // afterwards against the transaction.
            List<Tuple<BaseItem, ItemEntity>> items = await mWorkspaceServiceProvider.StartWorkspaceCommandAsync( WorkspaceCommandOptions.SaveChanges, ctx =>
            {
                var itemsWithEntities = new List<Tuple<BaseItem, ItemEntity>>();
                foreach ( BaseItem item in nonCataloguedItems )
                {
                    ItemEntity entity = ctx.GetOrCreateEntityFor( item );
                    itemsWithEntities.Add( Tuple.Create( item, entity ) );
                }
                return itemsWithEntities;
            } ).ConfigureAwait( false );

            foreach ( Tuple<BaseItem, ItemEntity> itemWithEntity in items )
            {
                BaseItem item = itemWithEntity.Item1;
                ItemEntity ent = itemWithEntity.Item2;
                item.Catalogue( tx, ent.ID, ent.Guid.ToGuid(), ent.Description, ent.Rating );
            }
        }

        private object GetValueToUse()
        {
            object valueToUse = mParams.Value;
            if ( valueToUse is null )
            {
                // A null value with a shared definition that has no values throws
                // NotSupportedException. Otherwise the definition's default is used.
                if (mParams.Definition is ISharedCustomPropertyDefinition && ((ISharedCustomPropertyDefinition)mParams.Definition).Values.IsEmpty() )
                    throw new NotSupportedException("Cannot add shared property without values");

                valueToUse = mParams.Definition.GetDefaultValue();
            }

            return valueToUse;
        }

        private CustomPropertyInstanceEntity AddPropertyToItemInWorkspaceAsync( IWorkspaceCommandContext ctx, IBaseItem item, object value )
        {
            CustomPropertyInstanceEntityValue entityValue = GetEntityValue( value );

            CustomPropertyInstanceEntity propEntity = CustomPropertyInstanceEntity.Create( item, mParams.Definition, entityValue );
            ctx.CustomPropertyInstancesDataProvider().Add( propEntity );

            return propEntity;
        }

        private CustomPropertyInstanceEntityValue GetEntityValue( object value )
        {
            var entityValue = new CustomPropertyInstanceEntityValue();

            // Shared values are stored by their ID. Any other value is stored as the string that
            // the definition produces for it.
            if ( value is ISharedCustomPropertyValue )
                entityValue.SharedValueID = ( (ISharedCustomPropertyValue)value ).ID;
            else
                entityValue.NonSharedValue = mParams.Definition.ValueAsString( value );

            return entityValue;
        }
    }
}
