/*
 * Serves Products_UserItems rows, loading each row's product and product file. It also projects a
 * per-user list of file paths with their product ids and names.
 */
using System.ComponentModel.Composition;
using System.Data.Objects;
using System.Collections.Generic;
using System.Linq;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.DataAccess.WebProducts;
using Connecter.DataAccess;

namespace Connecter.Personal.DataAccess.WebProducts
{
    /// <summary>
    /// A shared part is created once per container, so its pending add and delete sets are shared
    /// by every importer.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IReadOnlyDcWebPhysicalFilesDataProvider<Products_UserItems>))]
    [Export(typeof(ICommonDataProvider<Products_UserItems>))]
    internal class ProductPhysicalFilesDataProvider : WebProductsDataProviderBase<Products_UserItems>, 
                                                      IReadOnlyDcWebPhysicalFilesDataProvider<Products_UserItems>
    {
        protected override ObjectSet<Products_UserItems> ObjectSet
        {
            get
            {
                return this.ConreteContext.Products_UserItems;
            }
        }

        protected override ObjectQuery<Products_UserItems> GetWholeSet()
        {
            return ObjectSet
                    .Include("Product")
                    .Include("ProductFile");
        }

        #region IReadOnlyDcWebPhysicalFilesDataProvider<Products_UserItems> Members

        public IEnumerable<ProductPhisicalFileInfo> GetPhysicalFileInfosForUser(long userID)
        {
            // Queries the raw object set rather than GetWholeSet and ignores pending adds and
            // deletes; the filter and the projection both run in the store.
            var query = from i in ObjectSet
                        where i.Product.Users.Any(u => u.ID == userID)
                        select new ProductPhisicalFileInfo()
                        {
                            ID = i.ID,
                            FullPath = i.FullPath,
                            ProductID = i.Product.ID,
                            ProductName = i.Product.Name
                        };
            
            // ToArray runs the query at this point, so the returned list does not depend on the
            // context staying alive.
            return query.ToArray();
        }

        #endregion
    }
}
