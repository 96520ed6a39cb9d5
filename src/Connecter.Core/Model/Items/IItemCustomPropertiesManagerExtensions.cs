/*
 * Single-item convenience over the manager's batch method for adding a custom property to items.
 */
namespace Connecter.Model.Items
{
    using System.Threading.Tasks;

    using Connecter.Model.BusinessObjects;

    /// <summary>
    /// Provides a set of extension methods for <see cref="IItemCustomPropertiesManager"/> interface.
    /// </summary>
    public static class IItemCustomPropertiesManagerExtensions
    {
        #region Public Methods

        /// <summary>
        /// Wraps the item in a one-element array and returns the manager's task unchanged, so
        /// handling of a null value is left to the manager.
        /// </summary>
        public static Task AddCustomPropertyToItemAsync(
            this IItemCustomPropertiesManager manager,
            IBaseItem item,
            ICustomPropertyDefinition definition,
            object value = null)
        {
            return manager.AddCustomPropertyToItemsAsync(new[] { item }, definition, value);
        }
        #endregion Public Methods
    }
}
