/*
 * Serves Product entities with their previews, attributes, users, resource package links, and
 * categories together with each category's market and hierarchy. Products from base queries arrive
 * with these graphs filled.
 */
using System.ComponentModel.Composition;
using System.Data.Objects;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.DataAccess;

namespace Connecter.Personal.DataAccess.WebProducts
{
    [Export(typeof(ICommonDataProvider<Product>))]
    internal class ProductsDataProvider : WebProductsDataProviderBase<Product>
    {
        protected override ObjectSet<Product> ObjectSet
        {
            get
            {
                return this.ConreteContext.Products;
            }
        }

        /// <summary>
        /// The DCResourcePackages path goes one level further to each link's DCResourcePackage, so
        /// the package entities are loaded too.
        /// </summary>
        protected override ObjectQuery<Product> GetWholeSet()
        {
            return ObjectSet
                .Include("ProductPreviews")
                .Include("Categories")
                .Include("Categories.Market")
                .Include("Categories.Children")
                .Include("Categories.Parent")
                .Include("DCResourcePackages.DCResourcePackage")
                .Include("ProductAttributes")
                .Include("Users");
        }
    }
}
