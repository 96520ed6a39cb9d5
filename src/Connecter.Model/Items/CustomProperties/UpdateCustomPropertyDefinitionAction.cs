/*
 * Applies a batch of changes to one custom property definition in two phases inside a single
 * concurrent transaction that commits. The workspace phase loads the definition entity by ID,
 * applies each change to the stored entities and saves them. It also collects the value entities
 * created for added values. The in-memory phase then replays the same changes on the definition
 * object and turns the collected entities into new shared values. Finally it strips properties
 * holding a removed value from the catalogued items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.CustomProperties
{
  /// <summary>
  /// Updates a custom property definition including values and propagates any changes to shared properties to all the instances.
  /// </summary>
  internal class UpdateCustomPropertyDefinitionAction
  {
    private readonly ITransactionManager mTransactionManager;
    private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
    private readonly ICataloguedItemsContainer mCataloguedItemsContainer;
    private readonly UpdateCustomPropertyDefinitionActionParams mParams;

    /// <summary>
    /// Filled by add changes in the workspace phase and read by the in-memory phase, so it is
    /// complete only after ApplyUpdatesInWorkspaceAsync has finished.
    /// </summary>
    private readonly List<CustomPropertyDefinitionValueEntity> mAddedValuesEntities = new List<CustomPropertyDefinitionValueEntity> ();

    public UpdateCustomPropertyDefinitionAction (ITransactionManager transactionManager, ICataloguedItemsContainer cataloguedItemsContainer, IWorkspaceServiceProvider workspaceServiceProvider, UpdateCustomPropertyDefinitionActionParams prms)
    {
      mTransactionManager = transactionManager;
      mCataloguedItemsContainer = cataloguedItemsContainer;
      mWorkspaceServiceProvider = workspaceServiceProvider;
      mParams = prms;
    }

    public Task ExecuteAsync ()
    {
      // The workspace update is awaited before the in-memory update so that mAddedValuesEntities
      // is filled, and the transaction's tx is handed on for removing properties from items.
      return mTransactionManager.ExecuteConcurrentTransactionAsync ( TransactionOptions.Commit, 
        async tx => {
          await ApplyUpdatesInWorkspaceAsync ().ConfigureAwait ( false );
          UpdateDescriptionAndPropertyInstances ( tx );
        }
        );
    }

    private Task ApplyUpdatesInWorkspaceAsync ()
    {
      return mWorkspaceServiceProvider.StartWorkspaceCommandAsync ( WorkspaceCommandOptions.SaveChanges,
        ctx => {
          // If no entity has the definition's ID, nothing is persisted and no value entity is
          // collected, yet the in-memory phase still applies renames, value updates and removals.
          var definitionEntity = ctx.CustomPropertyDefinitionsDataProvider ().GetByID ( Definition.ID );
          if ( definitionEntity != null )
          {
            foreach ( var change in mParams.Changes )
            {
              ApplyChangeToDefinitionEntity ( ctx, definitionEntity, change );
            }
          }
        }
        );
    }

    private void UpdateDescriptionAndPropertyInstances (ITransaction tx)
    {
      // Apply changes to in-memory definition
      foreach ( var change in mParams.Changes )
      {
        // Add changes pass through ApplyChangeToDefinition untouched; new values reach the
        // in-memory definition only through the loop below.
        ApplyChangeToDefinition ( change );
      }

      // Create definition values for new values
      foreach ( var entity in mAddedValuesEntities )
      {
        // Each new value takes its ID and Guid from the entity, and its value from deserializing
        // the entity's Value string with the definition's property type.
        SharedDefinition.AddValue ( new SharedCustomPropertyValue ( entity.ID, entity.Guid.ToGuid (), SharedDefinition, SharedDefinition.PropertyType.DeserializeValueFromString ( entity.Value ) ) );
      }

      // With no removal changes the array is empty and no item is scanned.
      var removedValueChanges = mParams.Changes.OfType<RemovedSharedCustomPropertyValue> ().Select ( c => c.SharedCustomPropertyValue ).ToArray ();
      if ( removedValueChanges.Any () )
      {
        // Remove all custom property instances that use a removed value
        foreach ( BaseItem instance in mCataloguedItemsContainer.EnumerateItems ().Where ( i => i.CustomProperties.Any () ) )
        {
          // A property matches when its Value is one of the removed values; for example, an item
          // holding a removed value in two properties loses both in one call.
          var instances = instance.CustomProperties.Where ( p => removedValueChanges.Contains ( p.Value ) ).ToArray ();
          if ( instances.Any () )
          {
            instance.RemoveCustomProperties ( tx, instances );
          }
        }
      }
    }

    private CustomPropertyDefinitionBase Definition { get { return mParams.Definition; } }

    /// <summary>
    /// The cast runs only when an added value entity exists or a removal change is replayed, so a
    /// rename or value update never reaches it; for a definition of another type it throws
    /// InvalidCastException.
    /// </summary>
    private SharedCustomPropertyDefinition SharedDefinition { get { return (SharedCustomPropertyDefinition) Definition; } }

    /// <summary>
    /// Apply change to CustomPropertyDefinition entity.
    /// </summary>
    private void ApplyChangeToDefinitionEntity (IWorkspaceCommandContext ctx, CustomPropertyDefinitionEntity definitionEntity, CustomPropertyDefinitionChange change)
    {
      if ( change is RenameCustomPropertyDefinitionChange )
      {
        definitionEntity.Rename ( ( (RenameCustomPropertyDefinitionChange) change ).Name );
      }
      else if ( change is UpdateSharedCustomPropertyValue )
      {
        var updateValueChange = (UpdateSharedCustomPropertyValue) change;
        var sharedValue = (SharedCustomPropertyValue) updateValueChange.SharedCustomPropertyValue;
        // Value entities are matched to the in-memory value by ID; with no match the new value is
        // not persisted, though the in-memory value is still changed later.
        var entity = definitionEntity.Values.FirstOrDefault ( v => v.ID == sharedValue.ID );
        if ( entity != null )
        {
          entity.ChangeValue ( sharedValue.Definition.PropertyType.SerializeValueToString ( updateValueChange.NewValue ) );
        }
      }
      else if ( change is AddSharedCustomPropertyValue )
      {
        var addedValueChange = (AddSharedCustomPropertyValue) change;
        var entity = definitionEntity.AddNewValue ( addedValueChange.Value );
        mAddedValuesEntities.Add ( entity );
      }
      else if ( change is RemovedSharedCustomPropertyValue )
      {
        var removedValueChange = (RemovedSharedCustomPropertyValue) change;
        DeleteSharedPropertyValue ( ctx, definitionEntity, removedValueChange.SharedCustomPropertyValue );
      }
    }

    private void ApplyChangeToDefinition (CustomPropertyDefinitionChange change)
    {
      if ( change is RenameCustomPropertyDefinitionChange )
      {
        mParams.Definition.Rename ( ( (RenameCustomPropertyDefinitionChange) change ).Name );
      }
      else if ( change is UpdateSharedCustomPropertyValue )
      {
        var updateValueChange = (UpdateSharedCustomPropertyValue) change;
        var sharedValue = (SharedCustomPropertyValue) updateValueChange.SharedCustomPropertyValue;
        sharedValue.SetValue ( updateValueChange.NewValue );
      }
      else if ( change is RemovedSharedCustomPropertyValue )
      {
        var removedValueChange = (RemovedSharedCustomPropertyValue) change;
        SharedDefinition.RemoveValue ( removedValueChange.SharedCustomPropertyValue );
      }
    }

    /// <summary>
    /// Deletes a specific custom property value in the database.
    /// <para>
    /// DO NOT call outside the ApplyChangeToDefinitionEntity
    /// as it will load entities from database in possibly different context
    /// other than the ctx provided.
    /// </para>
    /// </summary>
    private void DeleteSharedPropertyValue (IWorkspaceCommandContext ctx, CustomPropertyDefinitionEntity definitionEntity, ISharedCustomPropertyValue sharedCustomPropertyValue)
    {
      var valueEntity = definitionEntity.Values.FirstOrDefault ( v => v.ID == sharedCustomPropertyValue.ID );
      if ( valueEntity != null )
      {
        // Instance entities that use the value are deleted first, then the value is removed from
        // the definition entity and deleted.
        var instanceEntities = ctx.CustomPropertyInstancesDataProvider ().GetInstancesWithSharedValue ( sharedCustomPropertyValue );
        foreach ( var instanceEntity in instanceEntities )
        {
          var item = mCataloguedItemsContainer.GetItemsByID ( instanceEntity.ItemID );
          if ( item != null )
          {
            // PrepareForDeletion runs only when the container knows the item; the instance entity
            // is deleted either way.
            instanceEntity.PrepareForDeletion ( item, sharedCustomPropertyValue.Definition );
          }

          ctx.CustomPropertyInstancesDataProvider ().Delete ( instanceEntity );
        }

        definitionEntity.RemoveValue ( valueEntity );
        ctx.CustomPropertyDefinitionsDataProvider ().DeleteValue ( valueEntity );
      }
    }
  }
}
