/*
 * Fetches products from a REST store client, mirrors the store's categories and resource packages
 * in the local database, and turns stored Product rows into DCWebProduct wrappers kept in a shared
 * cache. Requests for user products run one at a time and look in the cache first, then the
 * database, then the web. Downloaded metadata, galleries and files are saved in one workspace
 * command, after the market resources have been refreshed and validated. Sample products are
 * restored from numbered folders under the sample directory, saved with a Sample attribute and
 * linked to the files found on disk. Each wrapper calls back here the first time its ProductFiles
 * are read, which loads the files from the database and starts a background check of resource
 * packages and file hashes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Connecter;
using Connecter.DataAccess;
using Connecter.DataAccess.WebProducts;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.Model.Web;
using Connecter.Model.WebProducts.DC.Utility;
using Connecter.Services;
using Connecter.Threading;
using sybelio;
using sybelio.api.Rest;
using sybelio.api.Rest.Data.Items;
using sybelio.api.Rest.DC;
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.IO;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;
using Category = Connecter.Model.BusinessObjects.WebProducts.Category;
using ProductFile = Connecter.Model.BusinessObjects.WebProducts.ProductFile;

namespace Connecter.Model.WebProducts.DC
{
    /// <summary>
    /// Exported as one shared MEF part, so every importer from the container gets the same
    /// instance. They therefore share the locks, the single-slot task factories and the list of
    /// validation messages already logged.
    /// </summary>
    [Export(typeof (IDCWebProductsServiceProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DCWebProductsServiceProvider : IDCWebProductsServiceProvider
    {
        #region public implementation
        /// <summary>
        /// Locale passed to every REST call that takes one (metadata, categories, resource
        /// packages), so the names and descriptions stored in the database come back in this
        /// locale.
        /// </summary>
        public string DCRestApiLocale { get { return "En"; } }

        /// <summary>
        /// Stores the injected services and reads back the validation messages saved at the last
        /// shutdown, so they are not logged again. It subscribes to the shutdown message that
        /// writes them back, and creates the locks and the two task factories that each run one
        /// task at a time. The account manager is lazy and is resolved only when sample products
        /// are downloaded.
        /// </summary>
        [ImportingConstructor]
        public DCWebProductsServiceProvider(IDcRestAPI dcRestApi, IFileSystem fileSystem, ISettingsManager settingsManager,
            IMessageMediator messageMediator, IDispatcherService dispatcherService, IDCWebProductsCache productsCache,
            Lazy<IDCWebAccountManager> accountManager, IComponentSettingsProvider settingsProvider,
            IWebProductsWorkspaceServiceProvider workspaceServiceProvider)
        {
            mDcRestApi = dcRestApi;
            mFileSystem = fileSystem;
            mSettingsManager = settingsManager;
            mMessageMediator = messageMediator;
            mWebProductsWorkspaceServiceProvider = workspaceServiceProvider;
            mDispatcherService = dispatcherService;
            mProductsCache = productsCache;
            mSettingsProvider = settingsProvider;
            mAccountManager = accountManager;
            mLastInvalidErrorsMessages = new List<string>();
            // Initialize comes before TryGetStringValue, so this read and the later write at
            // shutdown both go through the provider set up for "WebProducts".
            mSettingsProvider.Initialize("WebProducts");
            string lastErrors = mSettingsProvider.TryGetStringValue(WebProductsSettingKeys.LastValidationErrors);
            if (!String.IsNullOrEmpty(lastErrors))
            {
                // The stored value is the ';'-joined list written by
                // OnApplicationShuttingDownEventHandler, so it is read back here as a
                // ';'-separated list of messages.
                string[] errors = StringUtil.ToStringArray(lastErrors, ';');
                mLastInvalidErrorsMessages.AddRange(errors);
            }
            // At shutdown the messages seen during this run are written back to the same setting.
            mMessageMediator.RegisterHandler("ApplicationIsShuttingDownMessage",
                OnApplicationShuttingDownEventHandler);

            mDcWebResourcesValidationServiceProvider = new DcWebResourcesValidationServiceProvider();
            mSampleProductsLock = new AsyncLock();
            mUserProductsLock = new object();
            mLock = new object();
            // Concurrency level 1 makes each factory run its tasks one after another. One queue
            // holds background file checks triggered by property reads; the other holds product
            // requests from the cache or database.
            mProductUpdatesTaskFactory = new LimitedConcurrencyLevelTaskFactory(1);
            mProductRequestsTaskFactory = new LimitedConcurrencyLevelTaskFactory(1);
        }

        /// <summary>
        /// Wraps a Product and adds two per-wrapper properties. The first is a flag, false at
        /// first, that LoadProductFiles sets once the files are read from the database. The second
        /// is a fresh lock object that serializes the background file updates for this one product.
        /// OnWebProductPropertyAccessed is passed as the callback that fires on property reads.
        /// </summary>
        public DCWebProduct CreateWebProduct(Product product)
        {
            var webProduct = new DCWebProduct(product, OnWebProductPropertyAccessed);
            webProduct.AddExternalProperty(WebProductExternalProperties.AreProductFilesLoaded, false, false);
            webProduct.AddExternalProperty(WebProductExternalProperties.ProductUpatesLock, new object(), true);
            return webProduct;
        }

        public IEnumerable<IWebProduct> CreateWebProducts(IEnumerable<Product> products)
        {
            // ToArray builds the wrappers once; a lazy Select would create new wrappers, each with
            // its own load flag and lock, on every enumeration.
            return products.Select(p => CreateWebProduct(p)).ToArray();
        }

        /// <summary>
        /// Saves for the user's own market in a new workspace command. The task completes with the
        /// wrappers of the products actually added, which leaves out those the user already owns.
        /// </summary>
        public Task<IEnumerable<IWebProduct>> SaveWebProductsToDBAsync(User user,
            IEnumerable<DCWebProductPartsHolder> webProductsInfo)
        {
            return SaveWebProductsToDBCoreAsync(user, user.Market, webProductsInfo);
        }

        /// <summary>
        /// Same as the async overload but runs inside a command context the caller already holds,
        /// so the caller controls the surrounding workspace command.
        /// </summary>
        public IEnumerable<IWebProduct> SaveWebProductsToDB(IWorkspaceCommandContext commandContext,
            User user, IEnumerable<DCWebProductPartsHolder> products)
        {
            return SaveWebProductsToDBCore(commandContext, user, user.Market, products);
        }

        /// <summary>
        /// The async lock lets only one caller at a time check for and restore samples. Two
        /// concurrent callers therefore cannot both find the database empty and save the samples
        /// twice; the second one finds them in the cache or database.
        /// </summary>
        public async Task<IEnumerable<IWebProduct>> GetSampleProductsAsync()
        {
            using (await mSampleProductsLock.AcquireLockAsync())
            {
                var sampleProducts = await GetSampleProductsFromDBAsync().ConfigureAwait(false);
                if (!sampleProducts.Any())
                {
                    // A failed restore is logged and the empty result from the database is
                    // returned, so callers get an empty list rather than an exception.
                    try
                    {
                        sampleProducts = await DownloadAndSaveSampleProductsAsync().ConfigureAwait(false);
                    }
                    catch (System.Exception ex)
                    {
                        Log.Error(ex, "Error while restoring the data for the sample products");
                    }
                }
                return sampleProducts;
            }
        }

        public Task<IEnumerable<IWebProduct>> GetOrDownloadUserProductsAsync(User user)
        {
            return GetOrDownloadUserProductsAsync(user, CancellationToken.None);
        }

        /// <summary>
        /// Runs on the single-slot request factory and under mUserProductsLock, so lookups and
        /// downloads do not overlap. The order is cache, then database, then web: only when the
        /// database holds nothing for the user is the store asked for purchases, which are then
        /// saved and returned. The cache is updated with whatever is found, including an empty
        /// list. Cancellation is checked after each costly step and ends the task as cancelled.
        /// </summary>
        public Task<IEnumerable<IWebProduct>> GetOrDownloadUserProductsAsync(User user, CancellationToken cancellationToken)
        {
            return mProductRequestsTaskFactory.StartNew(() =>
            {
                lock (mUserProductsLock)
                {
                    IEnumerable<IWebProduct> webProducts = mProductsCache.GetUserProducts();
                    if (webProducts.Any())
                        return webProducts;

                    webProducts = GetUserProductsFromDB(user);
                    cancellationToken.ThrowIfCancellationRequested();

                    if (!webProducts.Any())
                    {
                        IEnumerable<DCWebProductPartsHolder> partsHolders = DownloadProductsFromWeb(user, cancellationToken);
                        cancellationToken.ThrowIfCancellationRequested();
                        if (partsHolders.Any())
                        {
                            // Blocking on Result inside the request task keeps the lock held until
                            // the save finishes. A failed save rethrows here as an
                            // AggregateException and faults the task.
                            webProducts = SaveWebProductsToDBAsync(user, partsHolders).Result;
                            cancellationToken.ThrowIfCancellationRequested();
                        }
                    }
                    mProductsCache.UpdateCache(webProducts);
                    return webProducts;
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Fetches metadata, galleries and file lists for all purchased products in three batch
        /// calls keyed by product id, then builds one parts holder per purchased product in input
        /// order. A product with no metadata or no gallery aborts the whole call with a
        /// DataException. A product with no files is only logged and still gets a holder with an
        /// empty file set. ToDictionary throws if a response lists the same productID twice.
        /// </summary>
        public IEnumerable<DCWebProductPartsHolder> DownloadProductsData(IEnumerable<ProductInfo> purchasedProducts, CancellationToken ct)
        {
            List<DCWebProductPartsHolder> holders = new List<DCWebProductPartsHolder>();

            long[] productIDs = purchasedProducts.Select(p => p.productID).ToArray();
            ct.ThrowIfCancellationRequested();

            Dictionary<long, ProductMetadata> metadatas =
                mDcRestApi.GetProductMetadata(productIDs, DCRestApiLocale).ToDictionary(m => m.productID);
            ct.ThrowIfCancellationRequested();

            Dictionary<long, ProductGallery> galeries = mDcRestApi.GetGaleries(productIDs).ToDictionary(g => g.productID);
            ct.ThrowIfCancellationRequested();

            // A lookup is used because a product has many files. Indexing it with an unknown key
            // gives an empty sequence, which the loop below logs instead of failing.
            ILookup<long, sybelio.api.Rest.Data.Items.ProductFile> filesByProductIDs = mDcRestApi.GetProductFiles(productIDs).ToLookup(f => f.productID);
            ct.ThrowIfCancellationRequested();

            foreach (ProductInfo pinfo in purchasedProducts)
            {
                long productWebId = pinfo.productID;
                ProductMetadata metadata = null;
                if (!metadatas.TryGetValue(productWebId, out metadata))
                {
                    throw new DataException(string.Format("Cannot find ProductMetadata for product with id {0}", productWebId));
                }

                ProductGallery gallery = null;
                if (!galeries.TryGetValue(productWebId, out gallery))
                {
                    throw new DataException(string.Format("Cannot find ProductGallery for product {0} with id {1}", metadata.name, productWebId));
                }

                var files = filesByProductIDs[productWebId];
                if (!files.Any())
                {
                    Log.Error(string.Format("Cannot find ProductFiles for product {0} with id {1}", metadata.name, productWebId));
                }
                var info = new DCWebProductPartsHolder(metadata, gallery, new ProductFiles(productWebId, files));
                holders.Add(info);
            }
            return holders;
        }
        #endregion

        #region private helpers
        /// <summary>
        /// Checks the cache first, then falls back to a database query for products carrying the
        /// Sample attribute. Found rows are wrapped and put in the cache so later calls skip the
        /// query. Runs on the request factory, so it waits behind any pending user product request.
        /// </summary>
        private Task<IEnumerable<IWebProduct>> GetSampleProductsFromDBAsync()
        {
            return this.mProductRequestsTaskFactory.StartNew(() =>
            {
                var sampleProducts = this.mProductsCache.GetSampleProducts();
                if (!sampleProducts.Any())
                {
                    IEnumerable<Product> source = this.mWebProductsWorkspaceServiceProvider.StartWorkspaceQuery<IEnumerable<Product>>(queryContext =>
                        queryContext.GetDataProviderFor<Product>().Find(p => p.ProductAttributes.Any(a => a.Attribute == WebProductAttributes.Sample)));
                    if (source.Any())
                    {
                        sampleProducts = this.CreateWebProducts(source);
                        this.mProductsCache.UpdateCache(sampleProducts);
                    }
                }
                return sampleProducts;
            });
        }

        /// <summary>
        /// Restores samples only when a user is logged in and the sample directory exists. Every
        /// top-level folder whose name parses as a long is taken as a product id; for example,
        /// folders "1024" and "images" give only 1024. After saving with a null user and the Sample
        /// attribute, the files on disk are matched to the new product files and the cache is
        /// updated.
        /// </summary>
        private async Task<IEnumerable<IWebProduct>> DownloadAndSaveSampleProductsAsync()
        {
            var accountManager = mAccountManager.Value;
            if (!accountManager.IsUserLoggedIn)
                return Enumerable.Empty<IWebProduct>();
            // Refreshes categories and resource packages so the save below can find them; a
            // download or validation failure throws out of here and is logged by
            // GetSampleProductsAsync.
            EnsureMarketResources();
            var loggedInUser = accountManager.LoggedInUser;

            var sampleProductsDirectory = mSettingsManager.SampleProductsDirectory;
            if (!mFileSystem.DirectoryExists(sampleProductsDirectory))
                return Enumerable.Empty<IWebProduct>();

            var productDirectories = mFileSystem.EnumerateDirectories(sampleProductsDirectory.FullPath, SearchOption.TopDirectoryOnly);
            HashSet<long> productIDs = new HashSet<long>();
            foreach (var productDirectory in productDirectories)
            {
                var dirName = Path.GetFileName(productDirectory);
                long sampleproductWebID = 0;
                if (long.TryParse(dirName, out sampleproductWebID))
                    productIDs.Add(sampleproductWebID);
            }
            if (!productIDs.Any())
                return Enumerable.Empty<IWebProduct>();

            var webProductsPartsHolders = new List<DCWebProductPartsHolder>();
            var pidsArray = productIDs.ToArray();
            var resultMetadata =
                mDcRestApi.GetProductMetadata(pidsArray, DCRestApiLocale).ToDictionary(p => p.productID);
            // Unlike DownloadProductsData, an entirely empty metadata or gallery response is
            // reported as InvalidOperationException before the per-product checks. A partial
            // response still fails per product with DataException below.
            if (!resultMetadata.Any())
                throw new InvalidOperationException("No metadata found for sample products");

            var resultGallery = mDcRestApi.GetGaleries(pidsArray).ToDictionary(p => p.productID);
            if (!resultGallery.Any())
                throw new InvalidOperationException("Gallery not found for sample products");

            var resultFiles = mDcRestApi.GetProductFiles(pidsArray).ToLookup(p => p.productID);
            foreach (var productId in pidsArray)
            {
                ProductMetadata metadata = null;
                if (!resultMetadata.TryGetValue(productId, out metadata))
                {
                    throw new DataException(string.Format("Cannot find ProductMetadata for product with id {0}",
                        productId));
                }

                ProductGallery gallery = null;
                if (!resultGallery.TryGetValue(productId, out gallery))
                {
                    throw new DataException(string.Format("Cannot find ProductGallery for product {0} with id {1}",
                        metadata.name, productId));
                }

                var files = resultFiles[productId];
                if (!files.Any())
                    Log.Error(string.Format("Cannot find ProductFiles for product {0} with id {1}", metadata.name,
                        productId));
                webProductsPartsHolders.Add(new DCWebProductPartsHolder(metadata, gallery,
                    new ProductFiles(productId, files)));
            }

            // The samples are attached to the store's market (named WebServers.DC, as where the
            // login and the categories are kept). If there is none, nothing is saved and an empty
            // list is returned.
            var market = await mWebProductsWorkspaceServiceProvider.StartWorkspaceQueryAsync<Market>(
                queryContext =>
                    queryContext.GetDataProviderFor<Market>()
                        .FirstOrDefault(m => string.Equals(m.Name, WebServers.DC)))
                .ConfigureAwait(false);

            // With no market found nothing is saved or cached, and the caller gets an empty list.
            if (market == null)
                return Enumerable.Empty<IWebProduct>();
            // bool.TrueString is "True"; it becomes the value of the Sample attribute on each
            // saved sample, while GetSampleProductsFromDBAsync filters by the attribute alone.
            var attributeInfo = new ProductAttributeInfo(WebProductAttributes.Sample, bool.TrueString);
            // A null user means no ownership check and no user link, so samples belong to no user
            // and are found only through their attribute.
            var result = await this.SaveWebProductsToDBCoreAsync(null, market, webProductsPartsHolders, attributeInfo)
                .ConfigureAwait(false);

            await this.MatchSampleProductFilesAsync(result).ConfigureAwait(false);
            mProductsCache.UpdateCache(result);
            return result;
        }

        /// <summary>
        /// Walks the numbered sample folders again and, for each folder that matches a saved sample
        /// by IDOnWeb, links every file in it whose name matches one of the product's files. Each
        /// link is a new Products_UserItems row with the full path, its encoded form and an MD5
        /// hash, set as that product file's physical match. Files matching no product file are
        /// skipped. All new rows are saved by one SaveChanges at the end.
        /// </summary>
        private Task MatchSampleProductFilesAsync(IEnumerable<IWebProduct> sampleProducts)
        {
            return this.mWebProductsWorkspaceServiceProvider.StartWorkspaceCommandAsync(cmdContext =>
            {
                ICommonDataProvider<Product> productsProvider = cmdContext.GetDataProviderFor<Product>();
                ICommonDataProvider<Products_UserItems> productFilesProvider = cmdContext
                    .GetDataProviderFor<Products_UserItems>();
                foreach (string directory in
                    this.mFileSystem.EnumerateDirectories(this.mSettingsManager.SampleProductsDirectory.FullPath,
                        SearchOption.TopDirectoryOnly))
                {
                    string dirName = Path.GetFileName(directory);
                    long sampleproductWebID = 0;
                    if (long.TryParse(dirName, out sampleproductWebID))
                    {
                        Product product = DCWebProductsExtensions.GetWrappedProducts(sampleProducts)
                            .FirstOrDefault(p => p.IDOnWeb == sampleproductWebID);
                        if (product != null)
                        {
                            // The product was saved in a different command context, so it is
                            // attached here before its files are changed.
                            productsProvider.Attach(product);
                            IEnumerable<IFileInfo> fileInfos = this.mFileSystem.EnumerateFileInfos(directory, "*",
                                SearchOption.TopDirectoryOnly);
                            foreach (IFileInfo file in fileInfos)
                            {
                                ProductFile thisProduct =
                                    product.ProductFiles.FirstOrDefault(pf => FileUtils.EqualFileNames(pf.FileName, file.Name));
                                if (thisProduct != null)
                                {
                                    // FileHash records the hex MD5 of the file as found on disk at
                                    // matching time.
                                    Products_UserItems productFile = new Products_UserItems()
                                    {
                                        Product = product,
                                        FullPath = file.FullName,
                                        FullPathEnc = FileSystemPathEncoder.EncodeFilePath(file.FullName),
                                        FileHash = FileUtils.GenerateMD5HashHex(file.FullName)
                                    };
                                    thisProduct.PhysicalMatch = productFile;
                                    productFilesProvider.Add(productFile);
                                }
                            }
                        }
                    }
                }
                cmdContext.SaveChanges();
            });
        }

        /// <summary>
        /// Checks the cache again before querying, then loads the products whose Users include this
        /// user's ID and wraps them. An empty database result gives an empty sequence, which makes
        /// the caller go to the web.
        /// </summary>
        private IEnumerable<IWebProduct> GetUserProductsFromDB(User user)
        {
            var webProducts = mProductsCache.GetUserProducts();
            if (!webProducts.Any())
                return mWebProductsWorkspaceServiceProvider.StartWorkspaceQuery<IEnumerable<IWebProduct>>(queryContext =>
                {
                    IReadOnlyDataProvider<Product> productsProvider = queryContext.GetDataProviderFor<Product>();
                    Log.Debug("Start requesting user products from DB");
                    IEnumerable<Product> products =
                        productsProvider.Find(product => product.Users.Any(u => u.ID == user.ID));
                    if (products.Any())
                    {
                        return CreateWebProducts(products);
                    }
                    Log.Debug("End requesting user products from DB");
                    return Enumerable.Empty<IWebProduct>();
                });
            return webProducts;
        }

        /// <summary>
        /// Posts the start and end messages through the dispatcher, so listeners get them
        /// asynchronously. The finally block sends the end message on every path, including an
        /// empty purchase list and a failed download.
        /// </summary>
        private IEnumerable<DCWebProductPartsHolder> DownloadProductsFromWeb(User user, CancellationToken ct)
        {
            mDispatcherService.BeginInvoke(() => mMessageMediator.SendMessage("WebProductsDownloadStartedMessage"));
            try
            {
                Log.Debug("Start requesting user products from Web");
                var purchasedProducts = mDcRestApi.GetPurchasedProducts();
                if (!purchasedProducts.Any())
                {
                    return Enumerable.Empty<DCWebProductPartsHolder>();
                }
                return DownloadProductsData(purchasedProducts, ct);
            }
            finally
            {
                Log.Debug("End requesting user products from Web");
                mDispatcherService.BeginInvoke(() => mMessageMediator.SendMessage("WebProductsDownloadEndedMessage"));
            }
        }

        /// <summary>
        /// Wraps SaveWebProductsToDBCore in a new workspace command. attributeInfo is passed only
        /// for samples; the default null adds no attribute.
        /// </summary>
        private Task<IEnumerable<IWebProduct>> SaveWebProductsToDBCoreAsync(User user, Market market,
            IEnumerable<DCWebProductPartsHolder> webProductsInfo, ProductAttributeInfo attributeInfo = null)
        {
            return this.mWebProductsWorkspaceServiceProvider.StartWorkspaceCommandAsync
                (commandContext =>
                {
                    Log.Debug("Start saving user products to DB");
                    var webProducts = SaveWebProductsToDBCore(commandContext, user, market, webProductsInfo, attributeInfo);
                    Log.Debug("End saving user products to DB");
                    return webProducts;
                });
        }

        /// <summary>
        /// Refreshes market resources, then builds a new Product graph for each parts holder and
        /// adds all of them in one SaveChanges at the end. An exception for any product stops the
        /// loop before any product is added to the provider: a missing resource package or
        /// category, or a market without exactly one seller. Products the user already owns by
        /// IDOnWeb are skipped with a warning. Returns the wrappers of the new products in input
        /// order.
        /// </summary>
        IEnumerable<IWebProduct> SaveWebProductsToDBCore(IWorkspaceCommandContext commandContext, User user,
            Market market, IEnumerable<DCWebProductPartsHolder> products, ProductAttributeInfo attributeInfo = null)
        {
            // Must run before the lookups below. UpdateCategoriesInDB and
            // UpdateReousrcePackagesInDB delete rows with duplicate IDOnWeb, which would otherwise
            // make the ToDictionary calls throw, and they add any categories or packages the
            // products refer to.
            EnsureMarketResources();
            if (!products.Any())
            {
                Log.Debug("No products are provided to save to db");
                return Enumerable.Empty<IWebProduct>();
            }

            var rpProvider = commandContext.GetDataProvider<IReadOnlyDcResourcePackagesDataProvider<DCResourcePackage>>();
            var cat = commandContext.GetDataProviderFor<Category>();
            var dbPackages = rpProvider.GetAll().ToDictionary(rp => rp.IDOnWeb, rp => rp);
            // Only categories of the target market are considered, so a category id from another
            // market counts as missing and throws below.
            var dbCategories =
                cat.Find(c => c.Market.ID == market.ID).ToDictionary(c => c.IDOnWeb, c => c);
            List<WebProduct> results = new List<WebProduct>();
            foreach (var partsHolder in products)
            {
                var productWebID = partsHolder.Metadata.productID;

                // Ownership is checked by web id, so a store product is not added again for a user
                // who already has it.
                if (user != null && user.Products.Any(p => p.IDOnWeb == productWebID))
                {
                    Log.Warn("User {0} already contains product {1}", user.Name, partsHolder.Metadata.name);
                    continue;
                }

                var product = new Product();
                product.IDOnWeb = partsHolder.Metadata.productID;
                product.Guid = partsHolder.Metadata.productGUID;
                product.Name = partsHolder.Metadata.name;
                product.Link = partsHolder.Metadata.link;
                if (user != null) product.Users.Add(user);
                product.Market = market;
                // Single throws if the market has no seller or more than one.
                product.Seller = market.Sellers.Single();

                //save gallery
                //swap zooms
                int previewID = partsHolder.Gallery.previewID;
                // The gallery is sorted by index, and the image at position previewID is swapped
                // into slot 0 so the preview becomes the first image. For example, sorted [a, b,
                // c] with previewID 2 gives [c, b, a]. previewID is used as a position in the
                // sorted list, so it must be less than the image count.
                List<GalleryImage> imagesList =
                    new List<GalleryImage>(partsHolder.Gallery.gallery.OrderBy(g => g.index));

                if (previewID != 0)
                {
                    var backupZero = imagesList[0];
                    var backup = imagesList[previewID];
                    imagesList[0] = backup;
                    imagesList[previewID] = backupZero;
                }

                // One ProductPreview per image, with Index set to its position after the swap. The
                // large image becomes the thumbnail link and the zoom image the full-size link.
                for (int i = 0; i < imagesList.Count; i++)
                {
                    var galleryImage = imagesList[i];

                    var previewImage = new ProductPreview();
                    previewImage.Guid = "TODO";
                    previewImage.Index = i;
                    previewImage.LinkThumbnail = galleryImage.large;
                    previewImage.LinkFullsize = galleryImage.zoom;
                    previewImage.Width = 460;
                    previewImage.Height = 345;
                    previewImage.Product = product;
                }

                //create product files
                var files = partsHolder.Files;
                // Tracks the file identities already handled, so a file listed twice for the
                // product yields one ProductFile; files with an empty name are skipped as well.
                var productFilesProxyKeys = new HashSet<ProductFileIdentity>();

                //add the product files to the corresponding resource packages
                foreach (var file in files)
                {
                    if (string.IsNullOrEmpty(file.fileName) || !productFilesProxyKeys.Add(ProductFileIdentity.FromWebProductFile(file)))
                        continue;
                    // Each file's resource package must already be stored locally; a missing one
                    // aborts the whole batch with an exception.
                    DCResourcePackage rp = null;
                    if (!dbPackages.TryGetValue(file.resourcePackageID, out rp))
                    {
                        throw new System.Exception(string.Format("Resource package with ID {0} missing for product file {1} for product with ID {2}",
                                                                 file.resourcePackageID, file.fileName, productWebID));
                    }
                    Connecter.Model.WebProducts.DC.Utility.DCWebProductFilesServiceProvider.CreateProductFile(product, file, rp);
                }

                //save categories
                foreach (var categoryId in partsHolder.Metadata.categoryIDs)
                {
                    // Every category id in the metadata must exist for this market, or the batch
                    // is aborted.
                    Category cateogory = null;
                    if (!dbCategories.TryGetValue(categoryId, out cateogory))
                    {
                        throw new System.Exception(string.Format("Category with ID {0} missing for product with ID {1}!", categoryId, productWebID));
                    }
                    product.Categories.Add(cateogory);
                }

                //save resource packages
                foreach (var pack in partsHolder.Metadata.resourcePackages)
                {
                    // Links each listed resource package through a join row that carries the size
                    // given for this product.
                    DCResourcePackage rp = null;
                    if (!dbPackages.TryGetValue(pack.resourcePackageID, out rp))
                    {
                        throw new System.Exception(string.Format("Resource package with ID {0} missing for product with ID {1}!", pack.resourcePackageID, productWebID));
                    }
                    product.DCResourcePackages.Add(new Products_DCResourcePackages
                    {
                        DCResourcePackage = rp,
                        DCResourcePackageSize = pack.size
                    });
                }

                // Only samples pass an attributeInfo, so user products get no attribute.
                if (attributeInfo != null)
                {
                    ProductAttribute sampleProductAttribute = attributeInfo.CreateAttritue(product);
                    product.ProductAttributes.Add(sampleProductAttribute);
                }

                var webProduct = CreateWebProduct(product);
                results.Add(webProduct);
            }

            // Products reach the provider only after the whole loop has succeeded; with no
            // results, SaveChanges is skipped.
            if (results.Any())
            {
                var products_providers = commandContext.GetDataProviderFor<Product>();
                foreach (var product in results)
                {
                    products_providers.Add(product.WrappedProduct);
                }
                commandContext.SaveChanges();
            }
            return results;
        }

        /// <summary>
        /// Serializes the download, validation and database update of the store's categories and
        /// resource packages, so concurrent saves do not sync the same rows at once. It runs on
        /// every save, and any failure, including failed validation, propagates and stops the save.
        /// </summary>
        private void EnsureMarketResources()
        {
            lock(mLock)
            {
                var resources = DownloadMarketResources();
                ValidateMarketResources(resources);
                UpdateMarketResources(resources);
            }
        }

        /// <summary>
        /// Runs the sync in its own workspace command, separate from any command the caller is in.
        /// It rethrows after logging so the save above is stopped.
        /// </summary>
        private void UpdateMarketResources(DCWebMarketResources resources)
        {
            try
            {
                mWebProductsWorkspaceServiceProvider.StartWorkspaceCommand(commandContext => UpdateMarketResourcesInDB(commandContext, resources));
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "exception has occurred while trying to write sybelio categories and resource packages to db");
                throw;
            }
        }

        /// <summary>
        /// Categories first, then resource packages; each step saves its own changes.
        /// </summary>
        private void UpdateMarketResourcesInDB(IWorkspaceCommandContext commandContext, DCWebMarketResources resources)
        {
            UpdateCategoriesInDB(commandContext, resources.Categories);
            UpdateReousrcePackagesInDB(commandContext, resources.ResourcePackages);
        }

        /// <summary>
        /// Syncs the categories of the market named WebServers.DC, which must exist. Duplicates by
        /// IDOnWeb are deleted first; then stored categories absent from the web are deleted, web
        /// categories absent from the database are added, and parent links are corrected for all
        /// pairs. WebCategoriesChangedMessage is posted only when a category was deleted for lack
        /// of a match or added; removing duplicates alone sends none.
        /// </summary>
        private void UpdateCategoriesInDB(IWorkspaceCommandContext commandContext, IEnumerable<sybelio.api.Rest.Data.Items.Category> webCategories)
        {
            var aProvider = commandContext.GetDataProviderFor<Market>();
            var cProvider = commandContext.GetDataProviderFor<Category>();
            Market dcMarket = aProvider.FirstOrDefault(m => string.Equals(m.Name, WebServers.DC));
            var dbCategories = cProvider.Find(dbc => dbc.Market.ID == dcMarket.ID).ToList();

            //find the duplicate categories and remove them
            IEnumerable<Category> categoriesToRemove = GetDuplicateCategoriesToRemove(dbCategories);
            if (categoriesToRemove.Any())
            {
                DeleteCategories(commandContext, categoriesToRemove);
                // Keeps the in-memory list in step with the deletions so the pairing below does
                // not see deleted rows.
                dbCategories.RemoveRange(categoriesToRemove);
            }

            var categoriesPairCollection = new CategoryWebCategoryPairsCollection(dbCategories, webCategories);
            //remove the entries without corresponding webCategry and save
            var dbCategoriesToDelWithoutMatches = categoriesPairCollection.
                Where(pair => pair.HasEntity && !pair.HasWebObject).Select(pair => pair.Entity).ToArray();
            if (dbCategoriesToDelWithoutMatches.Any())
            {
                DeleteCategories(commandContext, dbCategoriesToDelWithoutMatches);
                categoriesPairCollection.Remove(dbCategoriesToDelWithoutMatches);
            }

            var categoriesWithoutMatches = categoriesPairCollection.Where(pair => pair.HasWebObject && !pair.HasEntity).Select(pair => pair.WebObject).ToArray();
            if (categoriesWithoutMatches.Any())
            {
                // New categories are created against the remaining entities, so their parents can
                // be stored categories or other new ones. They are then paired so the parent fixup
                // covers them too.
                var newCategories = AddWebCategoriesToDB(commandContext, dcMarket, categoriesPairCollection.Entities, categoriesWithoutMatches);
                categoriesPairCollection.Add(newCategories);                
            }
            FixupCategoriesParentChildRelationships(commandContext, categoriesPairCollection);
            if (dbCategoriesToDelWithoutMatches.Any() || categoriesWithoutMatches.Any())
                mDispatcherService.BeginInvoke(() => mMessageMediator.SendMessage("WebCategoriesChangedMessage"));

        }

        /// <summary>
        /// Deletes and saves at once, so later steps in the same context work on the reduced set.
        /// </summary>
        private static void DeleteCategories(IWorkspaceCommandContext commandContext, IEnumerable<Category> categoriesToRemove)
        {
            var categoryProvider = commandContext.GetDataProviderFor<Category>();
            foreach (var category in categoriesToRemove)
            {
                categoryProvider.Attach(category);
                categoryProvider.Delete(category);
            }
            commandContext.SaveChanges();
        }

        /// <summary>
        /// Sorting by ID keeps the row with the lowest ID for each IDOnWeb and returns the later
        /// ones. For example, rows (ID 5, web 40), (ID 2, web 40) and (ID 9, web 41) give [ID 5].
        /// Empty input gives an empty list.
        /// </summary>
        private IEnumerable<Category> GetDuplicateCategoriesToRemove(IEnumerable<Category> categories)
        {
            List<Category> result = new List<Category>();
            HashSet<long> categoryIDs = new HashSet<long>();
            foreach (var category in categories.OrderBy(c => c.ID))
            {
                if (categoryIDs.Contains(category.IDOnWeb))
                    result.Add(category);
                else
                    categoryIDs.Add(category.IDOnWeb);
            }
            return result;
        }

        /// <summary>
        /// Creates a Category for each given web category, then resolves parents from a dictionary
        /// of stored and new categories keyed by IDOnWeb, so a new category can hang under an old
        /// or another new one. Only web categories without a stored match may be passed: a web id
        /// already in dbCategories makes the dictionary Add throw. A non-negative parentID that
        /// resolves to nothing throws DataWriteException before anything is added; a negative one
        /// means no parent. Everything is saved at once and the new entities are returned.
        /// </summary>
        private IEnumerable<Category> AddWebCategoriesToDB(IWorkspaceCommandContext commandContext,
            Market market, IEnumerable<Category> dbCategories,  IEnumerable<sybelio.api.Rest.Data.Items.Category> webCategories)
        {
            var aProvider = commandContext.GetDataProviderFor<Market>();
            aProvider.Attach(market);
            var webCatsDictionary = dbCategories.ToDictionary(c => c.IDOnWeb, c => c);
            var addedEntities = new List<Category>();
            foreach (var webCategory in webCategories)
            {
                var c = new Category();
                c.IDOnWeb = webCategory.categoryID;
                c.Guid = webCategory.categoryGUID;
                c.Name = webCategory.name;
                c.Parent_Guid = webCategory.parentGUID;
                c.Market = market;
                addedEntities.Add(c);

                webCatsDictionary.Add(c.IDOnWeb, c);
            }

            foreach (var webCategory in webCategories)
            {
                // A second pass, because a parent may come after its child in the web list and
                // must already be in the dictionary.
                var c = webCatsDictionary[webCategory.categoryID];
                if (webCategory.parentID >= 0)
                {
                    Category parent;
                    if (!webCatsDictionary.TryGetValue(webCategory.parentID, out parent) || parent == null)
                    {
                        throw new DataWriteException(string.Format("Cannot find parent web category for category {0} with webID {1}, parentID {2}", webCategory.name,
                                                                   webCategory.categoryID, webCategory.parentID));
                    }

                    if (c.Parent == null || c.Parent.IDOnWeb != parent.IDOnWeb)
                    {
                        c.Parent = parent;
                    }
                }
                else if (c.Parent != null)
                {
                    c.Parent = null;
                }
            }

            var catsProvider = commandContext.GetDataProviderFor<Category>();
            foreach (var cat in addedEntities)
            {
                catsProvider.Add(cat);
            }

            commandContext.SaveChanges();
            return addedEntities;
        }

        //Fixes the parent-child relationships between the category and its webCategory
        //if they differ
        private void FixupCategoriesParentChildRelationships(IWorkspaceCommandContext commandContext,
            CategoryWebCategoryPairsCollection categoryPairs)
        {
            // For each pair, a negative web parentID clears a parent that is set. Otherwise the
            // parent is looked up among the pairs by web id and assigned when it is missing or
            // points to another category. Changes are collected first and applied afterwards with
            // one save, which is skipped when every parent already matches.
            var cProvider = commandContext.GetDataProviderFor<Category>();
            var catPairs = new List<Tuple<Category, Category>>();
            foreach (var pair in categoryPairs)
            {
                Category c = pair.Entity;
                sybelio.api.Rest.Data.Items.Category webCategory = pair.WebObject;
                var parent = c.Parent;
                long parentID = webCategory.parentID;
                if (parentID < 0)
                {
                    if (parent != null)
                    {
                        catPairs.Add(new Tuple<Category, Category>(c, null));
                    }
                }
                else if (parent == null || parent.IDOnWeb != parentID)
                {
                    var parentCat = categoryPairs.GetCategory(parentID);
                    catPairs.Add(new Tuple<Category, Category>(c, parentCat));
                }
            }

            if (catPairs.Any())
            {
                foreach (var catPair in catPairs)
                {
                    var cat = catPair.Item1;
                    var parent = catPair.Item2;
                    cProvider.Attach(cat);
                    cProvider.Attach(parent);
                    cat.Parent = parent;
                }
                commandContext.SaveChanges();
            }
        }

        /// <summary>
        /// Syncs resource packages. Duplicates by IDOnWeb are deleted, keeping the first in GetAll
        /// order; changed packages get the new properties; new web packages are added.
        /// ResourcePackagesChangedMessage is posted when a package was added or exists only in the
        /// database. Stored packages missing from the web only lead to that message, and their rows
        /// are kept.
        /// </summary>
        private void UpdateReousrcePackagesInDB(IWorkspaceCommandContext commandContext, IEnumerable<ResourcePackage> resourcePackages)
        {
            var rpProvider = commandContext.GetDataProvider<IDcResourcePackagesDataProvider<DCResourcePackage>>();
            var dbPackages = rpProvider.GetAll().ToList();

            //remove duplicate packages
            IEnumerable<DCResourcePackage> packagesToRemove = GetDuplicateResourcePackagesToRemove(dbPackages);
            if (packagesToRemove.Any())
            {
                foreach (var package in packagesToRemove)
                {
                    rpProvider.Attach(package);
                    rpProvider.Delete(package);
                }
                commandContext.SaveChanges();
                // Keeps the list in step with the deletions so the pairs collection sees one row
                // per web id.
                dbPackages.RemoveRange(packagesToRemove);
            }

            var pairs = new ResourcePackageWebResourcePackagePairsCollection(dbPackages, resourcePackages);
            var newWebPackages = pairs.Where(pair => pair.HasWebObject && !pair.HasEntity).Select(pair => pair.WebObject).ToArray();
            var removedWebPackages = pairs.Where(pair => pair.HasEntity && !pair.HasWebObject).Select(pair => pair.Entity).ToArray();
            // Computed before the new packages are added, so it covers only packages that were
            // already stored.
            var packagesWhithChanges = pairs.GetPairsWithChagnes();
            if (packagesWhithChanges.Any())
                UpdateResourcePackagesPropertiesInDB(commandContext, packagesWhithChanges);
            if (newWebPackages.Any())
                AddWebResourcePackagesToDB(commandContext, newWebPackages);
            if (removedWebPackages.Any() || newWebPackages.Any())
                mDispatcherService.BeginInvoke(() => mMessageMediator.SendMessage("ResourcePackagesChangedMessage"));

        }

        /// <summary>
        /// Keeps the first row per IDOnWeb in enumeration order (not sorted by ID, unlike
        /// categories) and returns the others. For example, web ids [3, 4, 3] return the third row.
        /// </summary>
        private IEnumerable<DCResourcePackage> GetDuplicateResourcePackagesToRemove(IEnumerable<DCResourcePackage> dbPackages)
        {
            List<DCResourcePackage> result = new List<DCResourcePackage>();
            HashSet<long> packageIDs = new HashSet<long>();
            foreach (var package in dbPackages)
            {
                if (packageIDs.Contains(package.IDOnWeb))
                    result.Add(package);
                else
                    packageIDs.Add(package.IDOnWeb);
            }
            return result;
        }

        /// <summary>
        /// Builds one DCResourcePackage per new web package with its id, name, extensions and
        /// description, and adds them all in one save.
        /// </summary>
        private bool AddWebResourcePackagesToDB(IWorkspaceCommandContext commandContext, IEnumerable<ResourcePackage> newWebResourcePackages)
        {
            var rpProvider = commandContext.GetDataProviderFor<DCResourcePackage>();
            var webPackages = new List<DCResourcePackage>();
            foreach (var rp in newWebResourcePackages)
            {
                var webPackage = new DCResourcePackage();
                webPackage.IDOnWeb = rp.packageID;
                webPackage.Name = rp.name;
                webPackage.Extensions = rp.extensions;
                webPackage.Description = rp.GetDescription();
                webPackages.Add(webPackage);
            }
            foreach(var wp in webPackages)
            {
                rpProvider.Add(wp);
            }
            commandContext.SaveChanges();
            return true;
        }

        /// <summary>
        /// Attaches each given package, deletes it, and saves once.
        /// </summary>
        private bool RemoveResourcePackagesFromDB(IWorkspaceCommandContext commandContext, IEnumerable<DCResourcePackage> removedWebPackages)
        {
            var rpProvider = commandContext.GetDataProviderFor<DCResourcePackage>();
            foreach(var wp in removedWebPackages)
            {
                rpProvider.Attach(wp);
                rpProvider.Delete(wp);
            }
            commandContext.SaveChanges();
            return true;
        }

        /// <summary>
        /// Copies name, description and extensions from each web package onto its stored package,
        /// then saves once.
        /// </summary>
        private void UpdateResourcePackagesPropertiesInDB(IWorkspaceCommandContext commandContext, IEnumerable<Pair<DCResourcePackage, ResourcePackage>> packagesToUpdate)
        {
            var rpProvider = commandContext.GetDataProviderFor<DCResourcePackage>();
            foreach (var pair in packagesToUpdate)
            {
                var rp = pair.Entity;
                var webRd = pair.WebObject;
                rpProvider.Attach(rp);
                rp.Name = webRd.name;
                rp.Description = webRd.GetDescription();
                rp.Extensions = webRd.extensions;
            }
            commandContext.SaveChanges();
        }

        /// <summary>
        /// Downloads categories and resource packages with two REST calls. A failure is logged and
        /// rethrown, which aborts EnsureMarketResources before anything in the database changes.
        /// </summary>
        private DCWebMarketResources DownloadMarketResources()
        {
            DCWebMarketResources resources = null;
            try
            {
                var categories = mDcRestApi.GetCategories(DCRestApiLocale);
                var resourcesPackages = mDcRestApi.GetResourcePackages(DCRestApiLocale);
                resources = new DCWebMarketResources(categories, resourcesPackages);
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "could not download market common resources");
                throw;
            }
            return resources;
        }

        /// <summary>
        /// Any invalid resource fails the whole sync with a DataException, whether or not its
        /// message is new. Messages are compared case-insensitively against those already seen,
        /// including those restored at startup, so each distinct message is logged once and kept
        /// for saving at shutdown.
        /// </summary>
        private void ValidateMarketResources(DCWebMarketResources resources)
        {
            var validationResult = mDcWebResourcesValidationServiceProvider.ValidateMarketResources(resources);
            if (validationResult.HasInvalidResources)
            {
                foreach (var validationError in validationResult.ValidationErrors)
                {
                    if (!mLastInvalidErrorsMessages.Contains(validationError.Exception.Message, StringComparer.OrdinalIgnoreCase))
                    {
                        mLastInvalidErrorsMessages.Add(validationError.Exception.Message);
                        Log.Error(validationError.Exception);
                    }
                }
                throw new DataException("There are some invalid sybelio market resources!");
            }
        }

        /// <summary>
        /// Only reads of ProductFiles act. The first read loads the files synchronously, then
        /// queues on the single-slot update factory a check that fills in missing resource packages
        /// and unlinks files changed on disk. Later reads do nothing, because LoadProductFiles
        /// returns false once the flag is set. Faults of the queued check are only logged by the
        /// continuation.
        /// </summary>
        private void OnWebProductPropertyAccessed(WebProduct webProduct, string propertyName)
        {
            if (propertyName == WebProductProperties.ProductFiles)
            {
                var thisWebProduct = (DCWebProduct)webProduct;
                if (LoadProductFiles(thisWebProduct))
                {
                    Task task =
                        mProductUpdatesTaskFactory.StartNew(() =>
                        {
                            var webProductLock = webProduct.GetExternalProperty(WebProductExternalProperties.ProductUpatesLock);
                            // The per-product lock object from CreateWebProduct keeps the updates
                            // for one product from overlapping.
                            lock (webProductLock.Value)
                            {
                                UpdateProductFilesWhithoutResourcePackages(thisWebProduct.WrappedProduct);
                                UpdateModifiedMatchedProductFiles(thisWebProduct.WrappedProduct);
                            }
                        });

                    task.ContinueWith(t => Log.Error(t.Exception, "error occurred while performing checks for modified matched product files! Product: " + thisWebProduct.ID),
                        CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
                }
            }
        }

        /// <summary>
        /// Returns false when the flag says the files were already loaded. Otherwise it queries the
        /// product's files and physical files, sets the flag and returns true. Each in-memory
        /// collection is refilled only when it is empty or its count differs from the database. For
        /// example, 2 in memory and 3 in the database gives a clear and 3 adds, while equal counts
        /// keep the in-memory items as they are.
        /// </summary>
        private bool LoadProductFiles(DCWebProduct product)
        {
            var filesLoadednessProperty = product.GetExternalProperty(WebProductExternalProperties.AreProductFilesLoaded);
            bool isLoaded = (bool) filesLoadednessProperty.Value;
            if (isLoaded) return false;
            mWebProductsWorkspaceServiceProvider.StartWorkspaceQuery((queryContext =>
            {
                var pswProvider = queryContext.GetDataProviderFor<ProductFile>();
                var ppProvider = queryContext.GetDataProviderFor<Products_UserItems>();
                var productFiles = pswProvider.Find((pfile => pfile.Product.ID == product.ID)).ToList();
                var physicalProductFiles = ppProvider.Find(pfile => pfile.Product.ID == product.ID).ToList();
                if (product.WrappedProduct.ProductFiles.Any())
                {
                    if (product.WrappedProduct.ProductFiles.Count() != productFiles.Count())
                    {
                        product.WrappedProduct.ProductFiles.Clear();
                        productFiles.ForEach(p => product.WrappedProduct.ProductFiles.Add(p));
                    }
                }
                else
                {
                    productFiles.ForEach(p => product.WrappedProduct.ProductFiles.Add(p));
                }
                if (product.WrappedProduct.PhysicalFiles.Any())
                {
                    if (product.WrappedProduct.PhysicalFiles.Count() != physicalProductFiles.Count())
                    {
                        product.WrappedProduct.PhysicalFiles.Clear();
                        physicalProductFiles.ForEach(f => product.WrappedProduct.PhysicalFiles.Add(f));
                    }
                }
                else
                {
                    physicalProductFiles.ForEach(f => product.WrappedProduct.PhysicalFiles.Add(f));
                }
            }));
            filesLoadednessProperty.Value = true;
            return true;
        }

        /// <summary>
        /// For product files with no resource package, downloads the product's web file list once,
        /// at the first such file, and finds each file by case-insensitive name. When the package
        /// with that web id is stored locally, it is assigned in its own command; missing web files
        /// or packages are logged and skipped. A WebException during the download is logged and
        /// leaves every remaining file unchanged.
        /// </summary>
        private void UpdateProductFilesWhithoutResourcePackages(Product product)
        {
            IEnumerable<sybelio.api.Rest.Data.Items.ProductFile> webFiles = null;
            foreach (var pfile in product.ProductFiles.Where(f => f.DCResourcePackage == null))
            {
                if (webFiles == null)
                {//will download the product files once for all the product files that do not have a resource package
                    try
                    {
                        webFiles = mDcRestApi.GetProductFiles(product.IDOnWeb);
                    }
                    catch (WebException webEx)
                    {
                        Log.Error(webEx, string.Format("Error while downloading product files for product {0}", product.Name));
                        return;
                    }
                }

                var thisWebFile = webFiles.FirstOrDefault(f => string.Equals(f.fileName, pfile.FileName, StringComparison.OrdinalIgnoreCase));
                if (thisWebFile != null)
                {
                    var thisResourcePackage = mWebProductsWorkspaceServiceProvider.StartWorkspaceQuery<DCResourcePackage>(queryContext => queryContext.GetDataProviderFor<DCResourcePackage>().FirstOrDefault(p => p.IDOnWeb == thisWebFile.resourcePackageID));
                    if (thisResourcePackage != null)
                    {
                        mWebProductsWorkspaceServiceProvider.StartWorkspaceCommand(commandContext =>
                        {
                            var pfProvider = commandContext.GetDataProviderFor<ProductFile>();
                            pfProvider.Attach(pfile);
                            pfile.DCResourcePackage = thisResourcePackage;
                            commandContext.SaveChanges();
                        });
                    }
                    else
                        Log.Error(string.Format("Error while updating resource packages. Cannot find resource package in DB for ProductFile {0} from Product {1}", pfile.FileName, product.Name));
                }
                else
                    Log.Error(string.Format("Cannot find web file for ProductFile {0} from Product {1}", pfile.FileName, product.Name));
            }
        }

        /// <summary>
        /// For each product file with a physical match, hashes the file on disk. When the hash is
        /// non-empty and CompareHashes reports NOT_EQUAL, it unlinks the physical item from its
        /// product file and stores the new hash, each change in its own command. An empty hash is
        /// skipped.
        /// </summary>
        private void UpdateModifiedMatchedProductFiles(Product product)
        {
            foreach (var pfile in product.ProductFiles)
            {
                var physicalMatch = pfile.PhysicalMatch;
                if (physicalMatch != null)
                {
                    var physicalFileHash = FileUtils.GenerateMD5HashHex(physicalMatch.FullPath);
                    if (!string.IsNullOrEmpty(physicalFileHash) && DCWebProductFilesServiceProvider.CompareHashes(physicalFileHash, pfile) == FileComparison.NOT_EQUAL)
                    {
                        mWebProductsWorkspaceServiceProvider.StartWorkspaceCommand(commandContext =>
                        {
                            var wpFilesProvider = commandContext.GetDataProviderFor<Products_UserItems>();
                            wpFilesProvider.Attach(physicalMatch);
                            physicalMatch.SetProductFile(null);
                            physicalMatch.FileHash = physicalFileHash;
                            commandContext.SaveChanges();
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Writes the seen validation messages joined by ';' so the constructor can read them back
        /// at the next start. Nothing is written when the list is empty, and a failure is logged
        /// rather than thrown so shutdown goes on.
        /// </summary>
        private void OnApplicationShuttingDownEventHandler()
        {
            try
            {
                if (mLastInvalidErrorsMessages.Any())
                {
                    var errorsString = StringUtil.ToString(mLastInvalidErrorsMessages, ';');
                    mSettingsProvider.SetStringValue(WebProductsSettingKeys.LastValidationErrors, errorsString);
                }
            }
            catch (System.Exception excp)
            {
                Log.Error(excp, "Error while saving last validation errors");
            }
        }
        #endregion

        #region fields
        /// <summary>
        /// Serializes EnsureMarketResources.
        /// </summary>
        readonly object mLock;
        /// <summary>
        /// Held by GetOrDownloadUserProductsAsync for the whole lookup-or-download.
        /// </summary>
        readonly object mUserProductsLock;
        /// <summary>
        /// Validation messages already logged; restored from settings at start, added to in
        /// ValidateMarketResources and saved at shutdown.
        /// </summary>
        readonly List<string> mLastInvalidErrorsMessages;
        private readonly IDcRestAPI mDcRestApi;
        private readonly IFileSystem mFileSystem;
        private readonly ISettingsManager mSettingsManager;
        private readonly IMessageMediator mMessageMediator;
        private readonly IDispatcherService mDispatcherService;
        private readonly IDCWebProductsCache mProductsCache;
        private readonly Lazy<IDCWebAccountManager> mAccountManager;
        private readonly IWebProductsWorkspaceServiceProvider mWebProductsWorkspaceServiceProvider;
        private readonly DcWebResourcesValidationServiceProvider mDcWebResourcesValidationServiceProvider;
        private readonly IComponentSettingsProvider mSettingsProvider;
        /// <summary>
        /// Runs the background product file checks from OnWebProductPropertyAccessed one at a time.
        /// </summary>
        private readonly TaskFactory mProductUpdatesTaskFactory;
        /// <summary>
        /// Runs user and sample product lookups one at a time.
        /// </summary>
        private readonly TaskFactory mProductRequestsTaskFactory;
        /// <summary>
        /// Awaitable lock around checking for and restoring samples.
        /// </summary>
        private readonly AsyncLock mSampleProductsLock;
        #endregion

        #region nested stuff
        /// <summary>
        /// Attribute number and value stamped on each product saved by SaveWebProductsToDBCore;
        /// used for the Sample marker.
        /// </summary>
        private class ProductAttributeInfo
        {
            public int Attribute { get; private set; }

            public string Value { get; private set; }

            public ProductAttributeInfo(int attribute, string value)
            {
                this.Attribute = attribute;
                this.Value = value;
            }

            /// <summary>
            /// Returns a new ProductAttribute linked to the product; the caller still adds it to
            /// the product's ProductAttributes.
            /// </summary>
            public ProductAttribute CreateAttritue(Product product)
            {
                return new ProductAttribute()
                {
                    Product = product,
                    Attribute = this.Attribute,
                    Value = this.Value
                };
            }
        }

        /// <summary>
        /// Keys passed to the component settings provider.
        /// </summary>
        private static class WebProductsSettingKeys
        {
            public static readonly ushort LastValidationErrors = 1;
        }

        /// <summary>
        /// Names of the per-wrapper properties created in CreateWebProduct and read by
        /// LoadProductFiles and OnWebProductPropertyAccessed.
        /// </summary>
        private static class WebProductExternalProperties
        {
            public static readonly string AreProductFilesLoaded = "AreProductFilesLoaded";
            public static readonly string ProductUpatesLock = "ProductUpatesLock";
        }
        #endregion
    }
}
