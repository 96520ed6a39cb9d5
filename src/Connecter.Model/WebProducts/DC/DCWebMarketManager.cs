using Connecter.Composition;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.Model.Web;
using sybelio.api.Rest;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Model.WebProducts.DC
{
    /// <summary>
    /// The store's market in the web products database: the row named WebServers.DC, where the
    /// login, the categories and the products of the store are kept, with the store as its one
    /// seller. It is made the first time it is asked for.
    /// </summary>
    [ExportService(ServiceType.Runtime, typeof(IDCWebMarketManager)),
        PartCreationPolicy(CreationPolicy.Shared)]
    internal class DCWebMarketManager : IDCWebMarketManager
    {
        private readonly IWebProductsWorkspaceServiceProvider mWebProductsWorkspaceServiceProvider;
        private readonly object mLock = new object();

        [ImportingConstructor]
        public DCWebMarketManager(IWebProductsWorkspaceServiceProvider webProductsWorkspaceServiceProvider)
        {
            mWebProductsWorkspaceServiceProvider = webProductsWorkspaceServiceProvider;
        }

        /// <summary>
        /// Gives true when the market is there at the end, found or made.
        /// </summary>
        public bool GetOrCreateMarket(out IMarket market)
        {
            lock (mLock)
            {
                market = mWebProductsWorkspaceServiceProvider.StartWorkspaceCommand(commandContext =>
                {
                    var markets = commandContext.GetDataProviderFor<Market>();
                    var dcMarket = markets.FirstOrDefault(m => string.Equals(m.Name, WebServers.DC));
                    if (dcMarket == null)
                    {
                        dcMarket = new Market { Name = WebServers.DC };
                        dcMarket.Sellers.Add(new Seller { Name = WebServers.DC });
                        markets.Add(dcMarket);
                        commandContext.SaveChanges();
                    }

                    return dcMarket;
                });
            }

            return market != null;
        }

        public Task<IEnumerable<IWebCategory>> SupplyAllCategoriesAsync(CancellationToken cancellation)
        {
            return mWebProductsWorkspaceServiceProvider.StartWorkspaceQueryAsync<IEnumerable<IWebCategory>>(queryContext =>
                queryContext.GetDataProviderFor<Category>().Find(c => c.Market.Name == WebServers.DC).ToArray(), cancellation);
        }
    }
}
