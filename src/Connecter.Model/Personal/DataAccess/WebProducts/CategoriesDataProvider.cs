/*
 * Supplies Category entities from the WebProducts context to consumers of
 * ICommonDataProvider<Category>, with the base class handling pending adds and deletes.
 */
using System.ComponentModel.Composition;
using System.Data.Objects;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.DataAccess;

namespace Connecter.Personal.DataAccess.WebProducts
{
    [Export(typeof(ICommonDataProvider<Category>))]
    internal class CategoriesDataProvider : WebProductsDataProviderBase<Category>
    {
        protected override ObjectSet<Category> ObjectSet
        {
            get
            {
                return this.ConreteContext.Categories;
            }
        }
        
        /// <summary>
        /// Eager-loads parent, children, market, and products with their users, so every base query
        /// returns categories with these relations filled.
        /// </summary>
        protected override ObjectQuery<Category> GetWholeSet()
        {
            return ObjectSet
                .Include("Parent")
                .Include("Children")
                .Include("Products")
                .Include("Market")
                .Include("Products.Users");
        }
    }
}
