/*
 * Domain event for a variant removed from an item version, holding the item, the version details
 * and the variant. Like the added event, all three are set once in the constructor and stay fixed,
 * because the setters are private.
 */
namespace Connecter.Model.Items
{
    using System;

    using Connecter.Model.BusinessObjects;

    public class ItemVersionVariantRemoved : IDomainEvent
    {
        #region Public Properties
        public IBaseItem Item { get; private set; }

        public IVersionDetails Version { get; private set; }

        public IVersionVariant Variant { get; private set; }

        #endregion Public Properties

        #region Public Constructors

        public ItemVersionVariantRemoved(IBaseItem item, IVersionDetails version, IVersionVariant variant)
        {
            this.Item = item;
            this.Version = version;
            this.Variant = variant;
        }

        #endregion Public Constructors
    }
}
