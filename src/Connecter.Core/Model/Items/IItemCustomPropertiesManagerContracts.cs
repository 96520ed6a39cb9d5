/*
 * Implements IItemCustomPropertiesManager with no behavior. Every property reports false, and
 * every method ignores its arguments and returns null instead of a Task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    public class IItemCustomPropertiesManagerContracts : IItemCustomPropertiesManager
    {
        #region Public Properties

        /// <summary>
        /// With all three flags false, any caller that checks IsAvailable or the permission flags
        /// treats this manager as unavailable and without rights.
        /// </summary>
        public bool IsAvailable { get { return false; } }

        public bool HasPermissionsToManageDefinitions { get { return false; } }

        public bool HasPermissionsToManageItemProperties { get { return false; } }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Returns a null reference rather than a completed task, so nothing is loaded and no work
        /// is scheduled.
        /// </summary>
        public Task LoadCustomPropertiesAsync() { return null; }

        public Task<ICustomPropertyDefinition> AddCustomPropertyDefinitionAsync(
            string name,
            CustomPropertyType type) { return null; }

        /// <summary>
        /// The optional value defaults to null.
        /// IItemCustomPropertiesManagerExtensions.AddCustomPropertyToItemAsync forwards to this
        /// method with a one-item array.
        /// </summary>
        public Task AddCustomPropertyToItemsAsync(
            IEnumerable<IBaseItem> items,
            ICustomPropertyDefinition definition,
            object value = null) { return null; }

        public Task<ISharedCustomPropertyDefinition> AddSharedCustomPropertyDefinitionAsync(
            string name,
            CustomPropertyType type,
            IEnumerable<object> values) { return null; }

        public Task DeleteCustomPropertyDefinitionAsync(ICustomPropertyDefinition definition) { return null; }

        public Task RemoveCustomPropertiesFromItemsAsync(IEnumerable<IBaseItem> items) { return null; }

        public Task RemoveCustomPropertyFromItemAsync(
            IBaseItem item,
            ICustomPropertyInstance propertyInstance) { return null; }

        public Task RenameCustomPropertyDefinitionAsync(
            ICustomPropertyDefinition definition,
            string name) { return null; }

        public Task SetCustomPropertyValueAsync(
            ICustomPropertyInstance customProperty,
            object value) { return null; }

        /// <summary>
        /// The changes are CustomPropertyDefinitionChange subtypes, such as rename, add, update or
        /// remove of shared values; all of them are ignored here.
        /// </summary>
        public Task UpdateSharedCustomPropertyDefinitionAsync(
            ISharedCustomPropertyDefinition definition,
            IEnumerable<CustomPropertyDefinitionChange> changes) { return null; }

        #endregion Public Methods
    }
}
