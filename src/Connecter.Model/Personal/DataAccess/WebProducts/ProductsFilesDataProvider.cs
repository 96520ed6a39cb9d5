/*
 * Serves ProductFile entities from the ProductFiles set of ConreteContext. The Export attribute
 * registers the class with MEF as the ICommonDataProvider for ProductFile.
 */
using System.ComponentModel.Composition;
using System.Data.Objects;
using Connecter.DataAccess;

namespace Connecter.Personal.DataAccess.WebProducts
{
    using Model = Connecter.Model.BusinessObjects.WebProducts;
	[Export(typeof(ICommonDataProvider<Model.ProductFile>))]
	internal class ProductsFilesDataProvider : WebProductsDataProviderBase<Model.ProductFile>
    {
        #region Overridden members

        protected override ObjectSet<Model.ProductFile> ObjectSet
        {
            get { return ConreteContext.ProductFiles; }
        }

        protected override ObjectQuery<Model.ProductFile> GetWholeSet()
        {
            // Include makes the query load PhysicalMatch and DCResourcePackage along with each
            // ProductFile, so these related entities come back in the same query.
            return ObjectSet.Include("PhysicalMatch").Include("DCResourcePackage");
        }
        #endregion
    }
}
