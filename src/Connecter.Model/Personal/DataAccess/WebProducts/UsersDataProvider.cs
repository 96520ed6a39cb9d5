/*
 * Serves User entities from the Users set of ConreteContext. The Export attribute registers the
 * class with MEF as the ICommonDataProvider for User.
 */
using System.ComponentModel.Composition;
using System.Data.Objects;
using Connecter.DataAccess;

namespace Connecter.Personal.DataAccess.WebProducts
{
    using Model = Connecter.Model.BusinessObjects.WebProducts;
    [Export(typeof(ICommonDataProvider<Model.User>))]
    internal class UsersDataProvider : WebProductsDataProviderBase<Model.User>
    {
        #region Properties

        protected override ObjectSet<Model.User> ObjectSet
        {
            get { return ConreteContext.Users; }
        }
        #endregion

        #region Overriden Members

        protected override ObjectQuery<Model.User> GetWholeSet()
        {
            // The dotted path "Market.Sellers" loads each user's Market and then that market's
            // Sellers, and the second Include adds the user's Products.
            return ObjectSet.Include("Market.Sellers").Include("Products");
        }
        #endregion
    }
}
