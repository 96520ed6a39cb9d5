/*
 * Asynchronous operations on web products: supplying all products or those matching a search
 * string, starring and unstarring, counting, and managing files linked to a product. The two
 * supply calls and the file-status call accept a cancellation token; the star, count and file add
 * and remove calls do not.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Connecter.Model.BusinessObjects.WebProducts;

namespace Connecter.Model.Web
{
    public interface IWebProductsManager
    {
        Task<SupplyResults<IWebProduct>> SupplyProductsAsync(CancellationToken cancellation);
        Task<SupplyResults<IWebProduct>> SupplyProductsForSearchAsync(string searchString, CancellationToken cancellation);

        Task StarProductAsync(IWebProduct product);
        Task UnstarProductAsync(IWebProduct product);

        Task<int> GetProductsCountAsync(bool includeSampleProducts);

        Task<ProductFileStatus> GetProductFileStatusAsync(string fileFullPath, CancellationToken cancellation);
        /// <summary>
        /// Files are added and checked by full path but removed through IWebProductFile objects.
        /// </summary>
        Task AddUserFilesToProductAsync(IEnumerable<string> filesFullPaths, IWebProduct product);
        Task RemoveUserFilesFromProductAsync(IEnumerable<IWebProductFile> productFiles);
    }
}
