/*
 * Lists products without searching: the sample products when they are enabled, then the given
 * user's products, each wrapped as a supply result. The two fetches run one after the other, and
 * the token is checked after each one. With no user and samples off, the result is empty.
 */
namespace Connecter.Model.WebProducts.DC
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Connecter.Model.BusinessObjects.WebProducts;

    internal class WebProductsSupplyAction : IDCWebProductsSupplyAction
    {
        private readonly User mUser;

        private readonly bool mShowSampleProducts;

        private readonly IDCWebProductsServiceProvider mDCWebProductsServiceProvider;

        public WebProductsSupplyAction(
            User user, 
            bool showSampleProducts, 
            IDCWebProductsServiceProvider dCWebProductsServiceProvider)
        {
            mUser = user;
            mShowSampleProducts = showSampleProducts;
            mDCWebProductsServiceProvider = dCWebProductsServiceProvider;
        }

        public async Task<SupplyResults<IWebProduct>> SupplyAsync(CancellationToken cancellation)
        {
            var products = new List<IWebProduct>();
            if (mShowSampleProducts)
            {
                // This call takes no token, so cancellation is only noticed once it has returned.
                var sampleProducts = await mDCWebProductsServiceProvider.GetSampleProductsAsync().ConfigureAwait(false);
                cancellation.ThrowIfCancellationRequested();

                products.AddRange(sampleProducts);
            }

            if (mUser != null)
            {
                var userProducts =
                    await
                    mDCWebProductsServiceProvider.GetOrDownloadUserProductsAsync(mUser, cancellation).ConfigureAwait(
                        false);
                cancellation.ThrowIfCancellationRequested();
                products.AddRange(userProducts);
            }

            // Every result gets weight 0, since nothing here ranks the products; the order is
            // samples first, then the user's products.
            return new SupplyResults<IWebProduct>(products.Select(p => new SupplyResult<IWebProduct>(p, 0)));
        }
    }
}
