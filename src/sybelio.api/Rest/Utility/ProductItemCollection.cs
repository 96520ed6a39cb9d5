/*
 * Stores product items keyed by their productID, so the collection holds at most one item per
 * product.
 */
using sybelio.api.Rest.Data.Items;
using System.Collections.Generic;

namespace sybelio.api.Rest.Utility {
    /// <summary>
    /// Collection class for all items that are only product id related.
    /// </summary>
    public class ProductItemCollection<TValue> : ItemCollectionBase<long, TValue> where TValue : ProductItemBase {
        public ProductItemCollection()
            : base() {
        }
        public ProductItemCollection( IEnumerable<TValue> collection )
            : base( collection ) {
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated productID, whereas the inherited indexer setter
        /// replaces the entry.
        /// </summary>
        public override void Add( TValue item ) {
            m_elements.Add( item.productID, item );
        }

        /// <summary>
        /// Removes whatever entry has this item's productID, even another instance.
        /// </summary>
        public override bool Remove( TValue item ) {
            return m_elements.Remove( item.productID );
        }

        public override bool Remove( long key ) {
            return m_elements.Remove( key );
        }
    }
}
