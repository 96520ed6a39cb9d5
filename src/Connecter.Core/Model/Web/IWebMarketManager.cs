/*
 * GetOrCreateMarket returns a bool and hands back the market through an out parameter. Categories
 * are supplied asynchronously, and that call can be cancelled.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

using Connecter.Model.BusinessObjects.WebProducts;

namespace Connecter.Model.Web
{
    public interface IWebMarketManager
    {
        bool GetOrCreateMarket(out IMarket market);

        Task<IEnumerable<IWebCategory>> SupplyAllCategoriesAsync(CancellationToken cancellation);
    }
}
