/*
 * Bundles one product's files under its ID and enumerates them through the copied list.
 */
using System.Collections.Generic;

namespace sybelio.api.Rest.Data.Items {
    public class ProductFiles : ProductItemBase, IEnumerable<ProductFile> {
        public List<ProductFile> files { get; private set; }

        public ProductFiles( long pProdutID, IEnumerable<ProductFile> pFiles ) {
            // Copying means later additions or removals in the source sequence leave this list
            // unchanged.
            files = new List<ProductFile>(pFiles);
            productID = pProdutID;
        }

        public IEnumerator<ProductFile> GetEnumerator() {
            return files.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
