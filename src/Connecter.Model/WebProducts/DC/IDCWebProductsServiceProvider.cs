/*
 * Contract for web product services: it turns Product objects into web products, saves downloaded
 * product parts to the database for a user (asynchronously, or synchronously within a workspace
 * command context), fetches sample products, and gets or downloads a user's products. It also
 * downloads product data for purchased products.
 */
namespace Connecter.Model.WebProducts.DC
{
    using Connecter.DataAccess;
    using Connecter.IO;
    using Connecter.Model.BusinessObjects;
    using Connecter.Model.BusinessObjects.WebProducts;
    using sybelio.api.Rest.Data.Items;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    internal interface IDCWebProductsServiceProvider
    {
        string DCRestApiLocale { get; }

        DCWebProduct CreateWebProduct(Product product);

        IEnumerable<IWebProduct> CreateWebProducts(IEnumerable<Product> products);

        Task<IEnumerable<IWebProduct>> SaveWebProductsToDBAsync(User user, IEnumerable<DCWebProductPartsHolder> webProductsInfo);
        
        IEnumerable<IWebProduct> SaveWebProductsToDB(IWorkspaceCommandContext commandContext, User user, IEnumerable<DCWebProductPartsHolder> products);

        Task<IEnumerable<IWebProduct>> GetSampleProductsAsync();

        Task<IEnumerable<IWebProduct>> GetOrDownloadUserProductsAsync(User user);

        Task<IEnumerable<IWebProduct>> GetOrDownloadUserProductsAsync(User user, CancellationToken cancellation);

        /// <summary>
        /// Takes purchased ProductInfo entries and yields DCWebProductPartsHolder values, the same
        /// type that both save methods take in.
        /// </summary>
        IEnumerable<DCWebProductPartsHolder> DownloadProductsData(IEnumerable<ProductInfo> purchasedProducts, CancellationToken cancellation);
    }
}
