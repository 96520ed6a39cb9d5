/*
 * Keeps a user's locally stored DC web products in line with what the DC REST service reports. One
 * path finds purchased products missing from the local set, downloads their full data, saves them
 * in one synchronous workspace command, puts them in the cache and flags them as new. The other
 * path fetches metadata and file lists for given products and reconciles their categories,
 * resource packages and product files with the local database. Each reconciliation works out its
 * additions and removals in memory first, by set difference on web IDs or on ProductFileIdentity.
 * It then applies them in workspace commands started asynchronously, whose errors go to OnError
 * and are logged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Connecter.DataAccess;
using Connecter.DataAccess.WebProducts;
using Connecter.Model.BusinessObjects.WebProducts;
using sybelio.api.Rest.DC;
using sybelio.api.Rest.Data.Items;
using sybelio.Diagnostics;
using Connecter.Model.WebProducts.DC.Utility;
using System;
using ProductFile = sybelio.api.Rest.Data.Items.ProductFile;
using Category = Connecter.Model.BusinessObjects.WebProducts.Category;

namespace Connecter.Model.WebProducts.DC
{
    /// <summary>
    /// Keeps no mutable state of its own beyond the four injected services, so every call depends
    /// only on its arguments and on what those services return.
    /// </summary>
    internal class DCWebProductsUpdatesHelper
    {
        /// <summary>
        /// mDcRestApi supplies purchased-product lists, metadata and file lists. Database reads and
        /// writes go through the workspace service provider's commands and queries, and
        /// mDCWebProductsServiceProvider downloads and saves full product data and supplies the
        /// REST locale.
        /// </summary>
        private readonly IDcRestAPI mDcRestApi;
        private readonly IDCWebProductsCache mProductsCache;
        private readonly IDCWebProductsServiceProvider mDCWebProductsServiceProvider;
        private readonly IWebProductsWorkspaceServiceProvider mWebProductsWorkspaceServiceProvider;

        public DCWebProductsUpdatesHelper(IDcRestAPI dcRestApi, IDCWebProductsCache productsCache, IDCWebProductsServiceProvider dCWebProductsServiceProvider,
            IWebProductsWorkspaceServiceProvider workspaceServiceProvider)
        {
            mDcRestApi = dcRestApi;
            mProductsCache = productsCache;
            mDCWebProductsServiceProvider = dCWebProductsServiceProvider;
            mWebProductsWorkspaceServiceProvider = workspaceServiceProvider;
        }

        #region New products

        /// <summary>
        /// Returns only the products that were saved in this call; it never re-saves products the
        /// user already has locally.
        /// </summary>
        public IEnumerable<IWebProduct> GetAndSaveNewUserProducts(User user, IEnumerable<Product> userProducts, CancellationToken cancellationToken)
        {
            // Local and remote products are matched by web ID; the HashSet gives constant-time
            // lookups in the filter below and absorbs duplicate local IDs.
            var productWebIDs = new HashSet<long>(userProducts.GetWebIDs());
            var remoteProducts = mDcRestApi.GetPurchasedProducts();
            // Checked after the blocking REST call and before any download, so a cancellation here
            // leaves the database untouched.
            cancellationToken.ThrowIfCancellationRequested();

            // Example: local web IDs {5, 7} and remote productIDs {5, 7, 9} leave only product 9
            // to download. ToArray evaluates the filter once for both Any and the download.
            var missingProductsInfo = remoteProducts.Where(p => !productWebIDs.Contains(p.productID)).ToArray();
            var addedWebProducts = Enumerable.Empty<IWebProduct>();
            // When nothing is missing, no download and no workspace command happen, and the empty
            // sequence is returned.
            if (missingProductsInfo.Any())
            {
                var newProductsFullInformation = mDCWebProductsServiceProvider.DownloadProductsData(missingProductsInfo, cancellationToken);
                // A cancellation during or right after the download still stops before
                // SaveNewWebProductsToDB, so nothing partial is written.
                cancellationToken.ThrowIfCancellationRequested();

                addedWebProducts = SaveNewWebProductsToDB(user, newProductsFullInformation);
            }

            return addedWebProducts;
        }

        /// <summary>
        /// Unlike the update methods below, this uses the synchronous StartWorkspaceCommand and
        /// passes the saved products back to the caller. The cache is updated with them before each
        /// is flagged IsNew, and the foreach casts every item to WebProduct.
        /// </summary>
        private IEnumerable<IWebProduct> SaveNewWebProductsToDB(User user, IEnumerable<DCWebProductPartsHolder> webProducts)
        {
            return mWebProductsWorkspaceServiceProvider.StartWorkspaceCommand(commandContext =>
            {
                var newProductsAdded = mDCWebProductsServiceProvider.SaveWebProductsToDB(commandContext, user, webProducts);
                mProductsCache.UpdateCache(newProductsAdded);

                foreach (WebProduct product in newProductsAdded)
                    product.IsNew = true;

                return newProductsAdded;
            });
        }

        #endregion

        #region DCResourcePackage

        /// <summary>
        /// Fetches the remote metadata and file lists once for all given products, then runs the
        /// three reconciliations against that same snapshot.
        /// </summary>
        public void UpdateProductsResources(IEnumerable<WebProduct> products, CancellationToken cancellationToken)
        {
            var webProductIDs = products.GetWebIDs();
            // Metadata is requested in the locale the DC service provider exposes, so category and
            // package data follow that locale.
            var webProductsMetadata = mDcRestApi.GetProductMetadata(webProductIDs, mDCWebProductsServiceProvider.DCRestApiLocale);
            cancellationToken.ThrowIfCancellationRequested();

            // Files without a file name are dropped. The rest are grouped by productID, and
            // indexing the lookup with a product's IDOnWeb yields an empty sequence when the
            // service listed no files for it.
            var webProductFilesLookup = mDcRestApi.GetProductFiles(webProductIDs)
                .Where(f => !string.IsNullOrEmpty(f.fileName))
                .ToLookup(pfile => pfile.productID);

            // Categories and resource packages are changed on the wrapped database entities, while
            // the file update takes the WebProduct wrappers because it reads their ProductFiles.
            var productsForUpdates = products.Select(p => p.WrappedProduct).ToArray();

            UpdateProductCategories(productsForUpdates, webProductsMetadata);
            UpdateProductsResourcePackages(productsForUpdates, webProductsMetadata);
            UpdateProductFiles(products, webProductFilesLookup);

            // Temporary fix : Collect memory Garbage, FreeImage Bitmap do not collect by them self
            GC.Collect();
        }

        #region Categories/Market

        /// <summary>
        /// The diff is computed synchronously from the entities' current Categories before the
        /// command starts; only the database work runs inside the asynchronous command, and
        /// failures there are logged through OnError.
        /// </summary>
        private void UpdateProductCategories(IEnumerable<Product> products, IEnumerable<ProductMetadata> webProductsMetadata)
        {
            var productCategoriesToAddPairs = new List<Tuple<Product, long[]>>();
            var productCategoriesToRemovePairs = new List<Tuple<Product, Category[]>>();

            GetChangesInProductsCategories(products, webProductsMetadata, productCategoriesToAddPairs, productCategoriesToRemovePairs);
            mWebProductsWorkspaceServiceProvider.StartWorkspaceCommandAsync(commandContext =>
                {
                    var productDataProvider = commandContext.GetDataProviderFor<Product>();

                    // Handle removed product categories
                    if (productCategoriesToRemovePairs.Any())
                    {
                        foreach (var productCategoryPair in productCategoriesToRemovePairs)
                        {
                            var product = productCategoryPair.Item1;
                            var CategoriesToRemove = productCategoryPair.Item2;

                            foreach (var input in CategoriesToRemove)
                            {
                                // The product is attached to this command's context before its
                                // Categories collection changes, so SaveChanges picks the change
                                // up.
                                productDataProvider.Attach(product);
                                product.Categories.Remove(input);
                            }

                        }

                        // Removals are saved before additions begin, so the two kinds of change go
                        // out in separate saves.
                        commandContext.SaveChanges();
                    }

                    if (productCategoriesToAddPairs.Any())
                    {
                        var categoriesDataProvider = commandContext.GetDataProviderFor<Category>();

                        // Only categories of the DC market are candidates, keyed by their web ID;
                        // ToDictionary throws if two such categories share an IDOnWeb.
                        var categories = categoriesDataProvider
                            .Find(c => string.Equals(c.Market.Name, sybelio.api.Rest.WebServers.DC))
                            .ToDictionary(c => c.IDOnWeb);

                        foreach (var productCategoryPair in productCategoriesToAddPairs)
                        {
                            var product = productCategoryPair.Item1;
                            var categoriesToAdd = productCategoryPair.Item2;

                            productDataProvider.Attach(product);

                            foreach (var newProductCategoryID in categoriesToAdd)
                            {
                                Category category;
                                // A web category ID with no matching local category is skipped
                                // silently, so the product just lacks that category until one
                                // exists locally.
                                if (categories.TryGetValue(newProductCategoryID, out category))
                                    product.Categories.Add(category);
                            }
                        }

                        commandContext.SaveChanges();

                    }

                })
                .OnError((ex) => Log.Error(ex, "Error while updating ProductCategories!"));
        }

        /// <summary>
        /// Products with no entry in the metadata are left unchanged. Building the dictionary
        /// throws if the service returns two metadata entries with the same productID.
        /// </summary>
        private void UpdateProductsResourcePackages(IEnumerable<Product> products, IEnumerable<ProductMetadata> webProductsMetadata)
        {
            var webProductsMetadataByProductWebIDs = webProductsMetadata.ToDictionary(m => m.productID);

            foreach (var product in products)
            {
                ProductMetadata productMetadata = null;
                if (webProductsMetadataByProductWebIDs.TryGetValue(product.IDOnWeb, out productMetadata))
                    UpdateProductResourcePackages(product, productMetadata);
            }
        }

        /// <summary>
        /// Example: local package web IDs {1, 2} and web IDs {2, 3} give new {3} and removed {1},
        /// while package 2 keeps its current size. Except also drops duplicate IDs from both
        /// results.
        /// </summary>
        private void UpdateProductResourcePackages(Product product, ProductMetadata productMetadata)
        {
            var currentResourcePackagesIDs = product.DCResourcePackages.Select(c => c.DCResourcePackage.IDOnWeb).ToArray();
            var webResourcePackagesIDs = productMetadata.resourcePackages.Select(p => p.resourcePackageID).ToArray();
            var newResourcePackagesIDs = webResourcePackagesIDs.Except(currentResourcePackagesIDs).ToArray();
            var removedResourcePackagesIDs = currentResourcePackagesIDs.Except(webResourcePackagesIDs).ToArray();

            // The web package list is keyed by package ID to read the size of each new package;
            // ToDictionary throws if the metadata lists a package twice.
            var webResourcePackagesLookup = productMetadata.resourcePackages
                .ToDictionary(p => p.resourcePackageID);

            // No workspace command is started when the local and web package sets already match.
            if (newResourcePackagesIDs.Any() || removedResourcePackagesIDs.Any())
            {
                mWebProductsWorkspaceServiceProvider.StartWorkspaceCommandAsync(commandContext =>
                    {
                        var productsDCPackagesDataProvider = commandContext.GetDataProviderFor<Product>();
                        productsDCPackagesDataProvider.Attach(product);

                        if (newResourcePackagesIDs.Any())
                        {
                            var dcPackagesDataProvider = commandContext
                                .GetDataProvider<IReadOnlyDcResourcePackagesDataProvider<DCResourcePackage>>();

                            var dcPackages = dcPackagesDataProvider.GetAll()
                                .ToDictionary(c => c.IDOnWeb);

                            foreach (var newPackageID in newResourcePackagesIDs)
                            {
                                // The indexer throws KeyNotFoundException when no local
                                // DCResourcePackage has this web ID, and SaveChanges below is then
                                // not reached.
                                var package = dcPackages[newPackageID];
                                var webResourcePackage = webResourcePackagesLookup[newPackageID];

                                // The join entity links the product to the local package and
                                // records the size the web metadata reports for this product.
                                var newProductDCResourcePackage = new Products_DCResourcePackages()
                                {
                                    DCResourcePackage = package,
                                    DCResourcePackageSize = webResourcePackage.size
                                };

                                product.DCResourcePackages.Add(newProductDCResourcePackage);
                            }
                        }

                        foreach (var packageID in removedResourcePackagesIDs)
                        {
                            // Removal matches on DCResourcePackage.IDOnWeb, as the diff above was
                            // computed.
                            var productDCResourcePackage = product.DCResourcePackages
                                .FirstOrDefault(p => p.DCResourcePackage.IDOnWeb == packageID);

                            product.DCResourcePackages.Remove(productDCResourcePackage);
                        }

                        commandContext.SaveChanges();
                    })
                    .OnError(ex => Log.Error(ex, "Error while updating product resource packages"));
            }
        }

        #endregion

        #region ProductFiles

        /// <summary>
        /// Reconciles each product's web-sourced files by ProductFileIdentity and starts one
        /// asynchronous command per product that has changes. It then updates file-to-package links
        /// for all products.
        /// </summary>
        void UpdateProductFiles(IEnumerable<WebProduct> products, ILookup<long, ProductFile> webProductFilesLookup)
        {
            foreach (var thisProduct in products)
            {
                var productFilesToRemove = new List<Connecter.Model.BusinessObjects.WebProducts.ProductFile>();
                var localUserProductFiles = new Dictionary<ProductFileIdentity, Connecter.Model.BusinessObjects.WebProducts.ProductFile>();
                // Files with IsUserAdded set are never inspected or removed here. Each remaining
                // file is cast to WebProductFile to reach its ProductFile entity.
                foreach (var localWebProductFile in thisProduct.ProductFiles.Where(p => p.IsUserAdded == false))
                {
                    var productFile = ((WebProductFile)localWebProductFile).ProductFile;
                    var productFileIdentity = ProductFileIdentity.FromProductFile(productFile);

                    // Manage cases where a product could have several vehicles files with different camera source (same renders)
                    if (!localUserProductFiles.ContainsKey(productFileIdentity))
                        localUserProductFiles.Add(productFileIdentity, productFile);
                    else
                        productFilesToRemove.Add(productFile);
                }

                // A product the service listed no files for gets an empty sequence here, so all of
                // its web-sourced local files end up in the removal list below.
                var webProductFiles = webProductFilesLookup[thisProduct.WrappedProduct.IDOnWeb];
                var webProductFilesIdentities = new HashSet<ProductFileIdentity>();

                var newProductFiles = new List<ProductFile>();

                foreach (var webFile in webProductFiles)
                {
                    var webFileIdentity = ProductFileIdentity.FromWebProductFile(webFile);

                    // Example: local identities {A, B} and web files A, C, C. A matches and leaves
                    // the local set, the first C is new, the second C is skipped as already seen,
                    // and B remains and is removed.
                    if (!webProductFilesIdentities.Contains(webFileIdentity) && !localUserProductFiles.ContainsKey(webFileIdentity))
                    {
                        newProductFiles.Add(webFile);
                    }

                    webProductFilesIdentities.Add(webFileIdentity);

                    // Removing an identity that is not present does nothing. Once matched, a local
                    // file cannot be matched again, and a later web file with that identity is
                    // blocked by the seen set.
                    localUserProductFiles.Remove(webFileIdentity);
                }

                // The remaining local Files downloaded from Web should be removed from DC Library
                if (localUserProductFiles.Values.Any())
                    productFilesToRemove.AddRange(localUserProductFiles.Values);

                // A product whose file set already matches the web starts no command.
                if (newProductFiles.Any() || productFilesToRemove.Any())
                {
                    mWebProductsWorkspaceServiceProvider.StartWorkspaceCommandAsync(commandContext =>
                        {
                            var thisDCPackageDataProvider = commandContext.GetDataProviderFor<DCResourcePackage>();
                            var packagesPhysicalMatchesDataProvider = commandContext.GetDataProviderFor<Products_UserItems>();

                            foreach (var newProductFile in newProductFiles)
                            {
                                // The local package is chosen by the web file's resourcePackageID
                                // and is null when none matches; the new file is created with that
                                // result.
                                var thisDCPackage = thisDCPackageDataProvider.FirstOrDefault(p => p.IDOnWeb == newProductFile.resourcePackageID);
                                DCWebProductFilesServiceProvider.CreateProductFile(thisProduct.WrappedProduct, newProductFile, thisDCPackage);
                            }

                            var productFileDataProvider = commandContext.GetDataProviderFor<Connecter.Model.BusinessObjects.WebProducts.ProductFile>();
                            foreach (var productFileToRemove in productFilesToRemove)
                            {
                                productFileDataProvider.Attach(productFileToRemove);

                                // References to the product and package are cleared, and any
                                // physical match is detached and deleted, before the file itself
                                // is deleted.
                                productFileToRemove.Product = null;

                                productFileToRemove.DCResourcePackage = null;

                                var productFilePhysicalMatch = productFileToRemove.PhysicalMatch;
                                if (productFilePhysicalMatch != null)
                                {
                                    productFilePhysicalMatch.Product = null;
                                    productFilePhysicalMatch.ProductFile = null;

                                    packagesPhysicalMatchesDataProvider.Attach(productFilePhysicalMatch);
                                    packagesPhysicalMatchesDataProvider.Delete(productFilePhysicalMatch);

                                    productFileToRemove.PhysicalMatch = null;
                                }

                                productFileDataProvider.Delete(productFileToRemove);
                            }

                            commandContext.SaveChanges();
                        })
                        .OnError(ex => Log.Error(ex, string.Format("Error while updating product files for product {0}", thisProduct.Name)));
                }
            }

            // Runs once after the loop over all products, with the same lookup, to check package
            // links on their existing files.
            UpdateProductFilesResourcePackages(products.Select(p => p.WrappedProduct).ToArray(), webProductFilesLookup);
        }

        /// <summary>
        /// The pairs are computed outside the command, and a command is started only if at least
        /// one file needs a different package.
        /// </summary>
        void UpdateProductFilesResourcePackages(IEnumerable<Product> products, ILookup<long, ProductFile> productFilesLookup)
        {
            var productFilesPackagesToUpdatePairs = new List<Tuple<DCResourcePackage, Connecter.Model.BusinessObjects.WebProducts.ProductFile>>();

            GetChangesInProductFilesAndResourcePackages(products, productFilesLookup, productFilesPackagesToUpdatePairs);

            if (productFilesPackagesToUpdatePairs.Any())
            {
                mWebProductsWorkspaceServiceProvider.StartWorkspaceCommandAsync(commandContext =>
                    {
                        var packagesDataProvider = commandContext.GetDataProviderFor<DCResourcePackage>();
                        var productFilesDataProvider = commandContext.GetDataProviderFor<Connecter.Model.BusinessObjects.WebProducts.ProductFile>();

                        foreach (var productFilesPackagesToUpdate in productFilesPackagesToUpdatePairs)
                        {
                            var resourcePackage = productFilesPackagesToUpdate.Item1;
                            var productFile = productFilesPackagesToUpdate.Item2;

                            // Both entities are attached to this command's context before the
                            // assignment, so SaveChanges writes the new link.
                            packagesDataProvider.Attach(resourcePackage);
                            productFilesDataProvider.Attach(productFile);
                            productFile.DCResourcePackage = resourcePackage;
                        }

                        commandContext.SaveChanges();
                    })
                    .OnError((ex) => Log.Error(ex, "Error while updating Product ResourcePackages!"));
            }
        }

        #endregion

        #endregion

        #region Helper

        /// <summary>
        /// Fills the two caller-owned lists instead of returning a value. Products without metadata
        /// add nothing to either list.
        /// </summary>
        private void GetChangesInProductsCategories(IEnumerable<Product> userProducts, IEnumerable<ProductMetadata> webProductsMetadata,
            List<Tuple<Product, long[]>> productCategoriesToAddPairs, List<Tuple<Product, Category[]>> productCategoriesToRemovePairs)
        {
            var webProductsMetadataByProductWebIDs = webProductsMetadata.ToDictionary(m => m.productID);

            foreach (Product product in userProducts)
            {
                ProductMetadata productMetadata = null;
                if (webProductsMetadataByProductWebIDs.TryGetValue(product.IDOnWeb, out productMetadata))
                {
                    var newProductCategoriesIDs = new List<long>();
                    // Example: current category web IDs {10, 20} and web IDs {20, 30}. 20 is found
                    // and dropped from the lookup, 30 is added to the new list, and the leftover
                    // category 10 is queued for removal.
                    var currentCategoriesLookup = product.Categories.Cast<Category>().ToDictionary(c => c.IDOnWeb);
                    foreach (long webCategoryID in productMetadata.categoryIDs)
                    {
                        if (currentCategoriesLookup.ContainsKey(webCategoryID))
                            currentCategoriesLookup.Remove(webCategoryID);
                        else
                            newProductCategoriesIDs.Add(webCategoryID);
                    }

                    if (newProductCategoriesIDs.Any())
                        productCategoriesToAddPairs.Add(Tuple.Create(product, newProductCategoriesIDs.ToArray()));

                    if (currentCategoriesLookup.Any())
                        productCategoriesToRemovePairs.Add(Tuple.Create(product, currentCategoriesLookup.Values.ToArray()));
                }
            }
        }

        /// <summary>
        /// Appends to the caller's list a local package and local file pair for each file whose
        /// package should change; it writes nothing to the database itself.
        /// </summary>
        private void GetChangesInProductFilesAndResourcePackages(IEnumerable<Product> products, ILookup<long, ProductFile> productFilesLookup,
            List<Tuple<DCResourcePackage, Connecter.Model.BusinessObjects.WebProducts.ProductFile>> productFilesPackagesToUpdatePairs)
        {
            // Local packages are loaded once in a separate workspace query and shared by every
            // product in the loop.
            var localDCPackages = mWebProductsWorkspaceServiceProvider.StartWorkspaceQuery
                (queryContext => queryContext.GetDataProvider<IReadOnlyDcResourcePackagesDataProvider<DCResourcePackage>>().GetAll());

            foreach (var product in products)
            {
                var webProductFilesIdentities = new Dictionary<ProductFileIdentity, ProductFile>();
                var webProductFiles = productFilesLookup[product.IDOnWeb];

                foreach (var webFile in webProductFiles)
                {
                    var webFileIdentity = ProductFileIdentity.FromWebProductFile(webFile);

                    // When several web files share an identity, only the first is kept.
                    if (!webProductFilesIdentities.ContainsKey(webFileIdentity))
                        webProductFilesIdentities.Add(webFileIdentity, webFile);
                }

                var productFilesToUpdate = new List<Connecter.Model.BusinessObjects.WebProducts.ProductFile>();
                foreach (var localProductFile in product.ProductFiles)
                {
                    var localFileIdentity = ProductFileIdentity.FromProductFile(localProductFile);

                    // Manage case where a product can have several vehicles files with different camera source (same renders)
                    if (webProductFilesIdentities.ContainsKey(localFileIdentity))
                        webProductFilesIdentities.Remove(localFileIdentity);
                    else
                        productFilesToUpdate.Add(localProductFile);
                }

                // For each collected file, the web file with the same identity, if one is still in
                // the dictionary, supplies the resourcePackageID.
                if (productFilesToUpdate.Any())
                {
                    foreach (var localProductFile in productFilesToUpdate)
                    {
                        var localFileIdentity = ProductFileIdentity.FromProductFile(localProductFile);

                        ProductFile webProductFile = null;
                        if (webProductFilesIdentities.TryGetValue(localFileIdentity, out webProductFile))
                        {
                            // A package ID with no local DCResourcePackage adds no pair, so that
                            // file keeps its current package.
                            var dcPackage = localDCPackages.FirstOrDefault(p => p.IDOnWeb == webProductFile.resourcePackageID);

                            if (dcPackage != null)
                                productFilesPackagesToUpdatePairs.Add(Tuple.Create(dcPackage, localProductFile));
                        }
                    }
                }

            }
        }

        #endregion
    }
}
