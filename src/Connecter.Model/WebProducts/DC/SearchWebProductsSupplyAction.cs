/*
 * Searches the signed-in user's products, and optionally the sample products, for a text query and
 * returns the matches as supply results weighted by their search score. SupplyAsync runs the work
 * on a pool task. GetProducts takes the product list from the cache when it is valid, otherwise
 * from a workspace query. GetProductSearchResults then builds a fresh search index over that list,
 * runs the query and maps the hits back to products by ID. Cancellation is checked before indexing
 * and again after searching.
 */
namespace Connecter.Model.WebProducts.DC
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Connecter.DataAccess;
    using Connecter.IO;
    using Connecter.Model.BusinessObjects.WebProducts;
    using Connecter.Model.Search;

    internal class SearchWebProductsSupplyAction : IDCWebProductsSupplyAction
    {
        private readonly User mUser;

        private readonly bool mShowSampleProducts;

        /// <summary>
        /// Used in place of the workspace query whenever it reports IsValid.
        /// </summary>
        private readonly IDCWebProductsCache mProductsCache;

        private readonly IWebProductsWorkspaceServiceProvider mWebProductsWorkspaceServiceProvider;

        private readonly IDCWebProductsServiceProvider mDCWebProductsServiceProvider;

        /// <summary>
        /// Query text, passed unchanged to the search service and matched against
        /// IndexFactory.ProductSearchFields.
        /// </summary>
        private readonly string mSearchString;

        public SearchWebProductsSupplyAction(
            User user, 
            bool showSampleProducts, 
            string searchString,
            IDCWebProductsCache productsCache,
            IWebProductsWorkspaceServiceProvider webProductsWorkspaceServiceProvider,
            IDCWebProductsServiceProvider dCWebProductsServiceProvider)
        {
            mUser = user;
            mShowSampleProducts = showSampleProducts;
            mSearchString = searchString;
            mProductsCache = productsCache;
            mWebProductsWorkspaceServiceProvider = webProductsWorkspaceServiceProvider;
            mDCWebProductsServiceProvider = dCWebProductsServiceProvider;
        }

        public Task<SupplyResults<IWebProduct>> SupplyAsync(CancellationToken cancellation)
        {
            // Because the token is also given to Task.Run, a token cancelled before the task
            // starts cancels it without running the lambda.
            return Task.Run(
                () =>
                    {
                        // With no signed-in user and samples off there is nothing to search, so
                        // the result is empty.
                        if (mUser == null && !mShowSampleProducts)
                        {
                            return SupplyResults.Create(Enumerable.Empty<SupplyResult<IWebProduct>>());
                        }

                        var products = GetProducts();
                        return GetProductSearchResults(products, cancellation);
                    },
                cancellation);
        }

        private IEnumerable<Product> GetProducts()
        {
            if (mProductsCache.IsValid)
            {
                // Cache entries are cast to DCWebProduct to reach the Product each one wraps; Cast
                // throws InvalidCastException on enumeration if an entry is of another type.
                return mProductsCache.GetProducts().Cast<DCWebProduct>().Select(p => p.WrappedProduct);
            }

            // On a cache miss, sample products are collected first and then the user's own
            // products, in one list returned from the query.
            return mWebProductsWorkspaceServiceProvider.StartWorkspaceQuery(
                queryContext =>
                    {
                        var productsDataProvider = queryContext.GetDataProviderFor<Product>();
                        var products = new List<Product>();
                        if (mShowSampleProducts)
                        {
                            var sampleProducts =
                                productsDataProvider.Find(
                                    p => p.ProductAttributes.Any(a => a.Attribute == WebProductAttributes.Sample));
                            products.AddRange(sampleProducts);
                        }

                        if (mUser != null)
                        {
                            var userProducts = productsDataProvider.Find(p => p.Users.Any(u => u.ID == mUser.ID));
                            products.AddRange(userProducts);
                        }

                        return products;
                    });
        }

        private SupplyResults<IWebProduct> GetProductSearchResults(IEnumerable<Product> products, CancellationToken ct)
        {
            // Checked before any index is built, so a cancelled request does no indexing work.
            ct.ThrowIfCancellationRequested();

            // Each call indexes only the products it was given, so hits can never refer to
            // products outside that list.
            var searchService = new LuceneSearchService(DirectoryPath.Empty);
            searchService.StartIndex();
            foreach (var p in products)
            {
                var index = IndexFactory.CreateIndex(p);
                searchService.AddToIndex(index);
            }

            // The calls run in this order: StartIndex, AddToIndex for each product, FinalizeIndex,
            // then Search.
            searchService.FinalizeIndex();
            var searchResult =
                searchService.Search(
                    mSearchString,
                    IndexFactory.ProductSearchFields,
                    IndexFactory.ProductNonSearchableFields);
            searchService.Dispose();

            ct.ThrowIfCancellationRequested();

            if (searchResult.Any())
            {
                // Hit keys are parsed as product IDs, so a key of "42" selects the product whose
                // ID is 42; long.Parse throws FormatException on a non-numeric key.
                var productResultsIDs = new HashSet<long>(searchResult.Select(index => long.Parse(index.ItemKey)));
                // Materialized so the join below enumerates a fixed array rather than re-running
                // the query behind products.
                var productResults = products.Where(p => productResultsIDs.Contains(p.ID)).ToArray();
                return CreateSupplyResultFromSearchResults(productResults, searchResult);
            }

            return SupplyResults.Create(Enumerable.Empty<SupplyResult<IWebProduct>>());
        }

        private SupplyResults<IWebProduct> CreateSupplyResultFromSearchResults(
            IEnumerable<Product> products,
            IEnumerable<SearchResultItem> searchResults)
        {
            // Join matches each product's ID text to a hit's ItemKey and keeps the hit's Weight,
            // so a product with two hits yields two results, listed in product order.
            var items =
                products.Join(searchResults, p => p.ID.ToString(), r => r.ItemKey, 
                (p, r) => CreateWebProductsSupplyResult(p, r.Weight)).ToList();

            return new SupplyResults<IWebProduct>(items);
        }

        private SupplyResult<IWebProduct> CreateWebProductsSupplyResult(Product product, float weight)
        {
            // The provider turns the data-layer Product into the IWebProduct handed back to
            // callers.
            var webProduct = mDCWebProductsServiceProvider.CreateWebProduct(product);
            return new SupplyResult<IWebProduct>(webProduct, weight);
        }
    }
}
