/*
 * Lookups over a definitions container: by ID, by Guid, or by value Guid across the values of
 * every shared definition. Each returns the first match in enumeration order, or null when nothing
 * matches.
 */
namespace Connecter.Model.Items
{
    using System;
    using System.Linq;

    using Connecter.Model.BusinessObjects;

    public static class ICustomPropertyDefinitionsContainerExtensions
    {
        #region Public Methods

        public static ICustomPropertyDefinition GetByID(this ICustomPropertyDefinitionsContainer container, long id)
        {
            return container.FirstOrDefault(d => d.ID == id);
        }

        public static ICustomPropertyDefinition GetByGuid(this ICustomPropertyDefinitionsContainer container, Guid guid)
        {
            return container.FirstOrDefault(d => d.Guid == guid);
        }

        public static ISharedCustomPropertyValue GetValueByGuid(
            this ICustomPropertyDefinitionsContainer container,
            Guid valueGuid)
        {
            // Flattens the Values of shared definitions only, so plain definitions are skipped,
            // and stops at the first value with a matching Guid.
            return container.OfType<ISharedCustomPropertyDefinition>().SelectMany(d => d.Values).FirstOrDefault(v => v.Guid == valueGuid);
        }

        #endregion Public Methods
    }
}
