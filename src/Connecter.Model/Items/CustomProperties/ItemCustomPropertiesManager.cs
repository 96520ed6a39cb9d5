/*
 * Fronts custom item properties as one shared MEF part. Each public operation checks one of two
 * permission identifiers, builds a one-shot action object from the injected services and the
 * call's arguments, and awaits it. Operations on definitions (add, rename, update, delete) check
 * the definition permission, operations on item values check the values permission, and loading
 * checks neither. No state is held here beyond the injected services and the availability flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.CustomProperties
{
    /// <summary>
    /// The export makes the part resolvable by its interface, and the shared policy gives every
    /// importer within a container the same instance.
    /// </summary>
    [Export(typeof(IItemCustomPropertiesManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ItemCustomPropertiesManager : IItemCustomPropertiesManager
    {
        /// <summary>
        /// Two separate identifiers split the right to shape definitions from the right to assign
        /// values on items.
        /// </summary>
        private const string ManageItemPropertiesDefinitionPermission = "efe388e5-097f-4562-b654-112e0f2b8f23";
        private const string ManageItemPropertiesValuesPermission = "038d97d2-f098-489d-a50a-5b545e151fb9";

        private readonly ITransactionManager mTransactionManager;
        private readonly IPermissionsManager mPermissionsManager;

        private readonly ICataloguedItemsContainer mCataloguedItemsContainer;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

        /// <summary>
        /// Held as the concrete type and passed only to the load, add and delete actions; rename
        /// and update reach definitions through the definition object they are given.
        /// </summary>
        private readonly CustomPropertyDefinitionsContainer mCustomPropertyDefinitionsContainer;

        /// <summary>
        /// Set once in the constructor; nothing in this class changes it afterwards, so a later
        /// workspace switch is not reflected here.
        /// </summary>
        public bool IsAvailable { get; private set; }

        /// <summary>
        /// Evaluated on every read rather than cached, so the answer follows the permissions
        /// manager's current state.
        /// </summary>
        public bool HasPermissionsToManageDefinitions => mPermissionsManager.HasPermissionsFor(ManageItemPropertiesDefinitionPermission);

        public bool HasPermissionsToManageItemProperties => mPermissionsManager.HasPermissionsFor(ManageItemPropertiesValuesPermission);

        /// <summary>
        /// MEF uses this constructor to satisfy the imports; the settings manager is only read for
        /// availability and is not stored.
        /// </summary>
        [ImportingConstructor]
        public ItemCustomPropertiesManager(
            ISettingsManager settingsManager,
            ITransactionManager transactionManager,
            ICataloguedItemsContainer cataloguedItemsContainer,
            IWorkspaceServiceProvider workspaceServiceProvider,
            CustomPropertyDefinitionsContainer customPropertyDefinitionsContainer,
            IPermissionsManager permissionsManager)
        {
            mTransactionManager = transactionManager;
            mPermissionsManager = permissionsManager;

            mCataloguedItemsContainer = cataloguedItemsContainer;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mCustomPropertyDefinitionsContainer = customPropertyDefinitionsContainer;
            // Available only when a workspace is active and it is a hosted (server) workspace, the
            // only one whose data providers store custom properties; with no active workspace the manager reports
            // unavailable and the null check keeps the type lookup from running.
            IsAvailable = settingsManager.ActiveWorkspace != null && settingsManager.ActiveWorkspace.WorkspaceType == WorkspaceType.HostedTeamwork;
        }

        /// <summary>
        /// Needs no permission, unlike every other operation here, and is the only action given all
        /// three of the transaction manager, the items container and the definitions container
        /// without request parameters.
        /// </summary>
        public async Task LoadCustomPropertiesAsync()
        {
            var action = new LoadCustomPropertiesAction(
                mTransactionManager,
                mWorkspaceServiceProvider,
                mCataloguedItemsContainer,
                mCustomPropertyDefinitionsContainer);
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // synchronization context.
            await action.ExecuteAsync().ConfigureAwait(false);
        }

        public async Task<ICustomPropertyDefinition> AddCustomPropertyDefinitionAsync(
            string name,
            CustomPropertyType type)
        {
            // The check runs before the action is built, so no action object exists unless it has
            // been passed.
            mPermissionsManager.VerifyPermissions(ManageItemPropertiesDefinitionPermission);
            var action = new AddCustomPropertyDefinitionAction(
                mWorkspaceServiceProvider,
                mCustomPropertyDefinitionsContainer,
                AddCustomPropertyDefinitionActionParams.ForNonSharedDefinition(
                    name,
                    type));
            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        public async Task RenameCustomPropertyDefinitionAsync(ICustomPropertyDefinition definition, string name)
        {
            mPermissionsManager.VerifyPermissions(ManageItemPropertiesDefinitionPermission);
            var action = new UpdateCustomPropertyDefinitionAction(
                mTransactionManager,
                mCataloguedItemsContainer,
                mWorkspaceServiceProvider,
                new UpdateCustomPropertyDefinitionActionParams(
                    (CustomPropertyDefinitionBase)definition,
                    new RenameCustomPropertyDefinitionChange(name)));
            await action.ExecuteAsync().ConfigureAwait(false);
        }

        public async Task<ISharedCustomPropertyDefinition> AddSharedCustomPropertyDefinitionAsync(
            string name, 
            CustomPropertyType type, 
            IEnumerable<object> values)
        {
            mPermissionsManager.VerifyPermissions(ManageItemPropertiesDefinitionPermission);
            var action = new AddCustomPropertyDefinitionAction(
                mWorkspaceServiceProvider,
                mCustomPropertyDefinitionsContainer,
                AddCustomPropertyDefinitionActionParams.ForSharedDefinition(
                    name,
                    type,
                    values));
            var definition = await action.ExecuteAsync().ConfigureAwait(false);
            // The action returns the base interface; this cast relies on the shared parameters
            // yielding a shared definition and throws InvalidCastException otherwise.
            return (ISharedCustomPropertyDefinition)definition;
        }

        public async Task UpdateSharedCustomPropertyDefinitionAsync(
            ISharedCustomPropertyDefinition definition, 
            IEnumerable<CustomPropertyDefinitionChange> changes)
        {
            mPermissionsManager.VerifyPermissions(ManageItemPropertiesDefinitionPermission);
            var action = new UpdateCustomPropertyDefinitionAction(
                mTransactionManager,
                mCataloguedItemsContainer,
                mWorkspaceServiceProvider,
                new UpdateCustomPropertyDefinitionActionParams(
                    (CustomPropertyDefinitionBase)definition,
                    changes));
            await action.ExecuteAsync().ConfigureAwait(false);
        }

        public async Task DeleteCustomPropertyDefinitionAsync(ICustomPropertyDefinition customPropertyDefinition)
        {
            mPermissionsManager.VerifyPermissions(ManageItemPropertiesDefinitionPermission);
            // Deletion is the only definition change given both the catalogued items container and
            // the definitions container.
            var action = new DeleteCustomPropertyDefinitionAction(
                mTransactionManager,
                mCataloguedItemsContainer,
                mWorkspaceServiceProvider,
                mCustomPropertyDefinitionsContainer,
                new DeleteCustomPropertyDefinitionActionParams(customPropertyDefinition));
            await action.ExecuteAsync().ConfigureAwait(false);
        }

        public async Task AddCustomPropertyToItemsAsync(IEnumerable<IBaseItem> items, ICustomPropertyDefinition definition, object value)
        {
            mPermissionsManager.VerifyPermissions(ManageItemPropertiesValuesPermission);
            var action = new AddCustomPropertyToItemsAction(
                mTransactionManager,
                mWorkspaceServiceProvider,
                new AddCustomPropertyToItemsActionParams(items.Cast<BaseItem>().ToArray(), definition, value));
            await action.ExecuteAsync().ConfigureAwait(false);
        }

        public async Task RemoveCustomPropertiesFromItemsAsync(IEnumerable<IBaseItem> items)
        {
            mPermissionsManager.VerifyPermissions(ManageItemPropertiesValuesPermission);
            var action = new RemoveCustomPropertiesFromItemsAction(
                mTransactionManager,
                mWorkspaceServiceProvider,
                new RemoveCustomPropertiesFromItemsActionParams(items.Cast<BaseItem>().ToArray()));
            await action.ExecuteAsync().ConfigureAwait(false);
        }

        public async Task RemoveCustomPropertyFromItemAsync(
            IBaseItem item, 
            ICustomPropertyInstance propertyInstance)
        {
            mPermissionsManager.VerifyPermissions(ManageItemPropertiesValuesPermission);
            var action = new RemoveCustomPropertyFromItemAction(
                mTransactionManager,
                mWorkspaceServiceProvider,
                new RemoveCustomPropertyFromItemActionParams((BaseItem)item, propertyInstance));
            await action.ExecuteAsync().ConfigureAwait(false);
        }

        public async Task SetCustomPropertyValueAsync(ICustomPropertyInstance customProperty, object value)
        {
            mPermissionsManager.VerifyPermissions(ManageItemPropertiesValuesPermission);
            var action = new SetCustomPropertyValueAction(
                mTransactionManager,
                mWorkspaceServiceProvider,
                new SetCustomPropertyValueActionParams((CustomPropertyInstance)customProperty, value));
            await action.ExecueAsync().ConfigureAwait(false);
        }
    }
}
