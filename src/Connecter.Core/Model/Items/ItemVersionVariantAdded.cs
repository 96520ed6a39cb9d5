/*
 * Domain event for a variant added to an item version, holding the item, the version details and
 * the variant. All three are set once in the constructor and can't be changed afterwards, because
 * the setters are private.
 */
namespace Connecter.Model.Items
{
    using System;

    using Connecter.Model.BusinessObjects;

    public class ItemVersionVariantAdded : IDomainEvent
    {
        #region Public Properties

        public IBaseItem Item { get; private set; }

        public IVersionDetails Version { get; private set; }

        public IVersionVariant Variant { get; private set; }
        #endregion Public Properties

        #region Public Constructors

        public ItemVersionVariantAdded(IBaseItem item, IVersionDetails version, IVersionVariant variant)
        {
            this.Item = item;
            this.Version = version;
            this.Variant = variant;
        }
        #endregion Public Constructors
    }
}
