/*
 * Adds one custom property definition in two steps: it stores a new definition entity through the
 * workspace, then builds the matching in-memory definition and appends it to the supplied
 * container. The stored entity comes first because the in-memory definition needs the ID, Guid
 * and, for shared definitions, the values that the entity carries. The params class fixes the kind
 * of definition up front, and both the entity factory and the model factory branch on that same
 * kind, so the two always agree.
 */
using System.Linq;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.CustomProperties
{
    class AddCustomPropertyDefinitionAction
    {
        #region Fields

        /// <summary>
        /// Supplied by the caller; this action only appends to it, once per successful
        /// ExecuteAsync, and never removes anything.
        /// </summary>
        private readonly CustomPropertyDefinitionsContainer mCustomPropertyDefinitionsContainer;
        private readonly AddCustomPropertyDefinitionActionParams mParams;

        private readonly IWorkspaceServiceProvider mworkspaceServiceProvider;

        #endregion

        #region Constructor

        /// <summary>
        /// No argument is checked here, so a null dependency only shows up when ExecuteAsync runs.
        /// </summary>
        public AddCustomPropertyDefinitionAction(IWorkspaceServiceProvider workspaceServiceProvider, CustomPropertyDefinitionsContainer customPropertyDefinitionsContainer, AddCustomPropertyDefinitionActionParams prms)
        {
            mCustomPropertyDefinitionsContainer = customPropertyDefinitionsContainer;
            mParams = prms;
            mworkspaceServiceProvider = workspaceServiceProvider;
        }

        #endregion 

        #region Methods

        /// <summary>
        /// If the workspace command fails, its exception propagates and the container is left
        /// unchanged, because the Add below runs only after the await completes.
        /// </summary>
        public async Task<ICustomPropertyDefinition> ExecuteAsync()
        {
            // ConfigureAwait(false) lets the rest of this method, including the container Add,
            // continue on a thread-pool thread instead of the caller's context.
            var definitionEntity = await AddDefinitionToWorkspaceAsync().ConfigureAwait(false);
            var definition = CreateDefinition(definitionEntity);
            mCustomPropertyDefinitionsContainer.Add(definition);

            return definition;
        }

        #endregion

        #region Private methods

        private Task<CustomPropertyDefinitionEntity> AddDefinitionToWorkspaceAsync()
        {
            // Runs inside a workspace command that saves its changes, so the insert is stored
            // with the command.
            return mworkspaceServiceProvider.StartWorkspaceCommandAsync(
                WorkspaceCommandOptions.SaveChanges, (IWorkspaceCommandContext ctx) =>
                {
                    // The instance handed to the provider is the one returned, so CreateDefinition
                    // later reads ID, Guid and Values from that same object.
                    var definition = CreateDefinitionEntity();
                    ctx.CustomPropertyDefinitionsDataProvider().Add(definition);
                    return definition;
                });
        }
        
        /// <summary>
        /// Any value other than Shared or NonShared throws here, before the provider's Add is
        /// called, so nothing is inserted.
        /// </summary>
        private CustomPropertyDefinitionEntity CreateDefinitionEntity()
        {
            switch (mParams.DefinitionType)
            {
                case CustomPropertyDefinitionType.Shared:
                    return CustomPropertyDefinitionEntity.CreateSharedDefinition(mParams.Name, mParams.PropertyType,  mParams.SharedDefinitionValues);
                    
                case CustomPropertyDefinitionType.NonShared:
                    return CustomPropertyDefinitionEntity.CreateNonSharedDefinition(mParams.Name, mParams.PropertyType);
                    
                default:
                    throw new NotSupportedException("definition type is not supported");
            }
        }

        /// <summary>
        /// Identity (ID and Guid) comes from the stored entity, while Name and PropertyType are
        /// taken again from the params; a new definition kind must be added to both switches.
        /// </summary>
        private ICustomPropertyDefinition CreateDefinition(CustomPropertyDefinitionEntity entity)
        {
            switch (mParams.DefinitionType)
            {
                case CustomPropertyDefinitionType.Shared:
                    // The shared values come from the entity rather than from the params, so the
                    // model holds whatever the entity factory kept.
                    return new SharedCustomPropertyDefinition(entity.ID, entity.Guid.ToGuid(), mParams.Name, mParams.PropertyType, entity.Values );
                    
                case CustomPropertyDefinitionType.NonShared:
                    return new CustomPropertyDefinition(entity.ID, entity.Guid.ToGuid(), mParams.Name, mParams.PropertyType );
                
                default:
                    throw new NotSupportedException("definition type is not supported");
            }
        }

        #endregion
    }

    /// <summary>
    /// Instances come only from the two factory methods, so DefinitionType and
    /// SharedDefinitionValues always match; the private setters mean the values never change after
    /// construction.
    /// </summary>
    class AddCustomPropertyDefinitionActionParams
    {
        #region Constructor

        public static AddCustomPropertyDefinitionActionParams ForSharedDefinition(string name, CustomPropertyType propertyType, IEnumerable<object> sharedDefinitionValues )
        {
            return new AddCustomPropertyDefinitionActionParams(name, CustomPropertyDefinitionType.Shared, propertyType, sharedDefinitionValues );
        }

        public static AddCustomPropertyDefinitionActionParams ForNonSharedDefinition(string name, CustomPropertyType propertyType)
        {
            // A non-shared definition gets an empty sequence rather than null, so readers of
            // SharedDefinitionValues need no null check.
            return new AddCustomPropertyDefinitionActionParams(name, CustomPropertyDefinitionType.NonShared, propertyType, Enumerable.Empty<object>());
        }
        private AddCustomPropertyDefinitionActionParams( string name, CustomPropertyDefinitionType definitionType, CustomPropertyType propertyType, IEnumerable<object> sharedDefinitionValues )
        {
            this.Name = name;
            this.DefinitionType = definitionType;
            this.PropertyType = propertyType;
            this.SharedDefinitionValues = sharedDefinitionValues;
        }

        #endregion

        #region Properties

        public string Name { get; private set; }

        public CustomPropertyDefinitionType DefinitionType { get; private set; }

        public CustomPropertyType PropertyType { get; private set; }

        public IEnumerable<Object> SharedDefinitionValues { get; private set; }

        #endregion
    }
}
