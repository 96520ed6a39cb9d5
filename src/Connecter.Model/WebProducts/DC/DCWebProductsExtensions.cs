/*
 * Unwraps web products into their inner Product objects and collects their web IDs, returning
 * arrays so each source sequence is enumerated only once per call.
 */
namespace Connecter.Model.WebProducts.DC
{
    using System.Collections.Generic;
    using System.Linq;

    using Connecter.Model.BusinessObjects.WebProducts;

    internal static class DCWebProductsExtensions
    {
        /// <summary>
        /// Every item must be a WebProduct: Cast throws InvalidCastException on any other
        /// IWebProduct implementation, and this also holds for the IWebProduct overload of
        /// GetWebIDs.
        /// </summary>
        public static IEnumerable<Product> GetWrappedProducts(this IEnumerable<IWebProduct> products)
        {
            return products.Cast<WebProduct>().Select(p => p.WrappedProduct).ToArray();
        }

        public static long[] GetWebIDs(this IEnumerable<Product> products)
        {
            return products.Select(p => p.IDOnWeb).ToArray();
        }

        public static long[] GetWebIDs(this IEnumerable<IWebProduct> products)
        {
            return products.Cast<WebProduct>().Select(p => p.WrappedProduct.IDOnWeb).ToArray();
        }
    }
}
