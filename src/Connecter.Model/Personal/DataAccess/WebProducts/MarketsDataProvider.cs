/*
 * Serves Market entities through the base provider. Every base query also loads each market's
 * sellers and categories eagerly through the overridden whole set.
 */
using System.ComponentModel.Composition;
using System.Data.Objects;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.DataAccess;

namespace Connecter.Personal.DataAccess.WebProducts
{
    [Export(typeof(ICommonDataProvider<Market>))]
    internal class MarketsDataProvider : WebProductsDataProviderBase<Market>
    {
        protected override ObjectSet<Market> ObjectSet
        {
            get
            {
                return this.ConreteContext.Markets;
            }
        }

        protected override ObjectQuery<Market> GetWholeSet()
        {
            return ObjectSet
                .Include("Sellers")
                .Include("Categories");
        }
    }
}
