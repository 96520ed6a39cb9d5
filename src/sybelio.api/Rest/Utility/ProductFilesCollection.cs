/*
 * Splits a flat sequence of product files into one ProductFiles bundle per product ID, and adds
 * extension methods that build these collections from sequences.
 */
using sybelio.api.Rest.Data.Items;
using System.Collections.Generic;
using System.Linq;

namespace sybelio.api.Rest.Utility {
    /// <summary>
    /// Collection used to group a products files together.
    /// </summary>
    public class ProductFilesCollection : ProductItemCollection<ProductFiles> {
        public ProductFilesCollection( IEnumerable<ProductFile> files )
            : base() {

            var nList = new List<ProductFile>( files );
            // Each pass groups every file sharing the first remaining file's ID, so IDs 5, 7, 5
            // yield bundles 5 (two files) and 7 (one).
            while( nList.Count > 0 ) {
                long thisProductID = nList[ 0 ].productID;
                var filesPerProduct = nList.Where( p => p.productID == thisProductID );
                ProductFiles singleFile = new ProductFiles( thisProductID, filesPerProduct );

                Add( singleFile );
                // Must follow the bundle's creation, since Where is lazy and removing first would
                // leave the bundle empty.
                nList.RemoveAll( p => p.productID == thisProductID );
            }
        }
    }

    public static class ProductFilesCollectionEnumUtils {
        public static ProductFilesCollection ToProductFilesCollection( this IEnumerable<ProductFile> Container ) {
            return new ProductFilesCollection( Container );
        }
    }

    public static class ProductItemCollectionEnumUtils {
        public static ProductItemCollection<T> ToProductItemCollection<T>( this IEnumerable<T> Container ) where T : ProductItemBase {
            return new ProductItemCollection<T>( Container );
        }
    }
}
