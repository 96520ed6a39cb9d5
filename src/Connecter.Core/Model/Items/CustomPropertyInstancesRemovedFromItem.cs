/*
 * Domain event naming an item and the property instances removed from it, built the same way as
 * the added event.
 */
namespace Connecter.Model.Items
{
    using System.Collections;
    using System.Collections.Generic;

    using Connecter.Model.BusinessObjects;

    public class CustomPropertyInstancesRemovedFromItem : IDomainEvent
    {
        #region Public Properties

        public IBaseItem Item { get; private set; }

        public IEnumerable<ICustomPropertyInstance> PropertyInstances { get; private set; }

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// Wraps the single instance in a one-element array, so handlers always read
        /// PropertyInstances as a sequence.
        /// </summary>
        public CustomPropertyInstancesRemovedFromItem(IBaseItem item, ICustomPropertyInstance propertyInstance)
            : this(item, new[] { propertyInstance })
        {
        }

        /// <summary>
        /// Stores the caller's sequence reference without copying it, so a lazy sequence runs again
        /// on every enumeration.
        /// </summary>
        public CustomPropertyInstancesRemovedFromItem(IBaseItem item, IEnumerable<ICustomPropertyInstance> propertyInstances)
        {
            this.Item = item;
            this.PropertyInstances = propertyInstances;
        }

        #endregion Public Constructors
    }
}
