/*
 * Serves ProductAttribute entities from the WebProducts context through the base provider, using
 * the plain object set with no eager-loaded relations.
 */
using System.ComponentModel.Composition;
using System.Data.Objects;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.DataAccess;

namespace Connecter.Personal.DataAccess.WebProducts
{
    [Export(typeof(ICommonDataProvider<ProductAttribute>))]
    internal class ProductAttributesDataProvider : WebProductsDataProviderBase<ProductAttribute>
    {
        protected override ObjectSet<ProductAttribute> ObjectSet
        {
            get
            {
                return this.ConreteContext.ProductAttributes;
            }
        }
    }
}
