/*
 * Keeps the signed-in user's web products and their links to local files in step with a local data
 * store and a remote service. Product lists are built by supply actions, which get the current
 * user, or null when nobody is signed in. Every database read or write runs inside a query or
 * command lambda from the workspace provider. Each command ends with SaveChanges, and file add or
 * remove events go out only after that save. The shared instance subscribes to logout and
 * path-change events when it is built: logout clears the products cache, and moved files or
 * folders have their stored paths rewritten.
 */
using Connecter.Composition;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.Model.Items;
using Connecter.Model.Repositories;
using Connecter.Model.Web;
using Connecter.Model.WebProducts.DC.Utility;
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Product = Connecter.Model.BusinessObjects.WebProducts.Product;

namespace Connecter.Model.WebProducts.DC
{
    /// <summary>
    /// Manages all products uploaded to the web maintaining client-side cache which reduces server roundtrips.
    /// </summary>
    [ExportService( ServiceType.Runtime, typeof( IDCWebProductsManager ) ),
        PartCreationPolicy( CreationPolicy.Shared )]
    internal class DCWebProductsManager : IDCWebProductsManager
    {
        /// <summary>
        /// Only ShowSampleProducts is read. It is read on every call, so changing the setting
        /// affects the next supply or search.
        /// </summary>
        private readonly ISettingsManager mSettingsManager;
        /// <summary>
        /// Passed only to search actions, and emptied when the user logs out.
        /// </summary>
        private readonly IDCWebProductsCache mProductsCache;
        // manages web account data for the local session
        private readonly IDCWebAccountManager mDcWebAccountManager;
        /// <summary>
        /// Remote side, used by the supply actions and for counting sample products.
        /// </summary>
        private readonly IDCWebProductsServiceProvider mDCWebProductsServiceProvider;

        /// <summary>
        /// Every database query and command in this class goes through contexts that this provider
        /// opens.
        /// </summary>
        private readonly IWebProductsWorkspaceServiceProvider mWebProductsWorkspaceServiceProvider;

        [ImportingConstructor]
        public DCWebProductsManager( ISettingsManager settingsManager, IDCWebProductsCache productsCache,
            IDCWebAccountManager dcWebAccountManager, IDCWebProductsServiceProvider dCWebProductsServiceProvider,
            IWebProductsWorkspaceServiceProvider webProductsWorkspaceServiceProvider )
        {
            this.mDcWebAccountManager = dcWebAccountManager;
            this.mSettingsManager = settingsManager;
            this.mProductsCache = productsCache;
            this.mDCWebProductsServiceProvider = dCWebProductsServiceProvider;
            this.mWebProductsWorkspaceServiceProvider = webProductsWorkspaceServiceProvider;

            // Once the instance exists, logout and path-change events are handled here for the
            // whole session.
            mDcWebAccountManager.UserLoggedOut += this.OnUserLoggedOutEventHandler;

            MessageBus.RegisterEventHandler<ItemFullPathChanged>( this.OnItemFullPathChangedDomainEventHandler );
            MessageBus.RegisterEventHandler<RepositoryFullPathChanged>( this.OnRepositoryFullPathChangedDomainEventHandler );
        }

        /// <inheritdoc />
        public async Task<SupplyResults<IWebProduct>> SupplyProductsAsync( CancellationToken cancellation )
        {
            User loggedInUser = null;

            if ( mDcWebAccountManager.IsUserLoggedIn )
            {
                // The as-cast yields null if the account manager returns some other user type, so
                // the action then gets null as if nobody were signed in.
                loggedInUser = mDcWebAccountManager.LoggedInUser as User;
            }

            var supplyProductsAction = new WebProductsSupplyAction( loggedInUser,
                mSettingsManager.ShowSampleProducts, mDCWebProductsServiceProvider );

            return await supplyProductsAction.SupplyAsync( cancellation ).ConfigureAwait( false );
        }

        public async Task<SupplyResults<IWebProduct>> SupplyProductsForSearchAsync( string searchString,
            CancellationToken cancellation )
        {
            User loggedInUser = null;

            if ( mDcWebAccountManager.IsUserLoggedIn )
            {
                loggedInUser = mDcWebAccountManager.LoggedInUser as User;
            }

            // Unlike the plain supply, search also takes the cache and workspace provider, so
            // results can draw on local data.
            var supplyProductsAction = new SearchWebProductsSupplyAction( loggedInUser,
                mSettingsManager.ShowSampleProducts, searchString, mProductsCache,
                mWebProductsWorkspaceServiceProvider, mDCWebProductsServiceProvider );

            return await supplyProductsAction.SupplyAsync( cancellation ).ConfigureAwait( false );
        }

        /// <inheritdoc />
        public async Task StarProductAsync( IWebProduct product )
        {
            // Throws InvalidCastException if the product is not a DCWebProduct.
            var thisProduct = ( ( DCWebProduct ) product ).WrappedProduct;

            await mWebProductsWorkspaceServiceProvider.StartWorkspaceCommandAsync( commandContext =>
            {
                var productsProvider = commandContext.GetDataProviderFor<Product>();
                // Attaching makes the context track the detached product. The new attribute is
                // then stored through its Product reference, since it is never added to a
                // provider. Its value is the string "True".
                productsProvider.Attach( thisProduct );

                var dbAttr = new ProductAttribute();
                dbAttr.Attribute = WebProductAttributes.Starred;
                dbAttr.Value = true.ToString();
                dbAttr.Product = thisProduct;

                commandContext.SaveChanges();
            } ).ConfigureAwait( false );
        }

        /// <inheritdoc />
        public async Task UnstarProductAsync( IWebProduct product )
        {
            var thisProduct = ( ( DCWebProduct ) product ).WrappedProduct;
            // The lookup uses the in-memory product. If no Starred attribute is found, no command
            // runs and the call does nothing.
            var attr = thisProduct.ProductAttributes
                .FirstOrDefault( pattr => pattr.Attribute == WebProductAttributes.Starred );

            if ( attr != null )
            {
                await mWebProductsWorkspaceServiceProvider.StartWorkspaceCommandAsync( commandContext =>
                {
                    var productsProvider = commandContext.GetDataProviderFor<ProductAttribute>();
                    productsProvider.Delete( attr );
                    commandContext.SaveChanges();
                } ).ConfigureAwait( false );
            }
        }

        public Task<ProductFileStatus> GetProductFileStatusAsync( string fileFullPath,
            CancellationToken cancellation )
        {
            return mWebProductsWorkspaceServiceProvider.StartWorkspaceQueryAsync( queryContext =>
            {
                var dbFilesProvider = queryContext.GetDataProviderFor<Products_UserItems>();
                var encodedPath = FileSystemPathEncoder.EncodeFilePath( fileFullPath );
                // Rows are matched by encoded path, so the query path is encoded the same way
                // before comparing.
                var dbFile = dbFilesProvider.FirstOrDefault( dbfile => dbfile.FullPathEnc == encodedPath );

                // Cancellation is checked only after the lookup has run.
                cancellation.ThrowIfCancellationRequested();

                // No row gives None. A row with no ProductFile was added by hand (UserAdded). A
                // row tied to a product file is Matched.
                if ( dbFile == null )
                {
                    return ProductFileStatus.None;
                }

                if ( dbFile.ProductFile == null )
                {
                    return ProductFileStatus.UserAdded;
                }

                return ProductFileStatus.Matched;
            }, cancellation );
        }

        public async Task<int> GetProductsCountAsync( bool includeSampleProducts )
        {
            // When nobody is signed in, the local database is not queried. The result is either
            // the remote sample count or 0.
            if ( !mDcWebAccountManager.IsUserLoggedIn )
            {
                return includeSampleProducts ? await GetSampleProductsCountAsync().ConfigureAwait( false ) : 0;
            }

            var user = mDcWebAccountManager.LoggedInUser as User;

            var count = await mWebProductsWorkspaceServiceProvider.StartWorkspaceQueryAsync( queryContext =>
            {
                IReadOnlyDataProvider<Product> productsProvider = queryContext.GetDataProviderFor<Product>();

                // Products linked to this user's ID are counted first. When asked, products
                // carrying the Sample attribute are counted separately and the two numbers are
                // added.
                int result = productsProvider.Count(
                    p => p.Users.Any( u => u.ID == user.ID )
                );

                if ( includeSampleProducts )
                {
                    result +=
                        productsProvider.Count(
                            p => p.ProductAttributes.Any( a => a.Attribute == WebProductAttributes.Sample ) );
                }

                return result;
            } ).ConfigureAwait( false );

            return count;
        }

        public async Task<int> GetSampleProductsCountAsync()
        {
            var supplierActions = await mDCWebProductsServiceProvider.GetSampleProductsAsync().ConfigureAwait( false );
            // Calls the remote service on each request; nothing is cached.
            return supplierActions.Count();
        }

        public Task AddUserFilesToProductAsync( IEnumerable<string> filesFullPaths,
            IWebProduct product )
        {
            return mWebProductsWorkspaceServiceProvider.StartWorkspaceCommandAsync( commandContext =>
            {
                var productsProvider = commandContext.GetDataProviderFor<Product>();
                var thisProduct = ( ( DCWebProduct ) product ).WrappedProduct;
                productsProvider.Attach( thisProduct );

                // Product file names are keyed by their encoded form, so several product files
                // sharing a name fall under one key.
                var thisProductFiles = thisProduct.ProductFiles.ToLookup( pfile =>
                    FileSystemPathEncoder.EncodeFilePath( pfile.FileName ) );

                // Local paths already linked to the product are skipped, so adding a file twice
                // changes nothing.
                var thisProductPhysicalFiles = new HashSet<string>( thisProduct.PhysicalFiles.Select( pfile => pfile.FullPathEnc ) );

                foreach ( var fileFullPath in filesFullPaths )
                {
                    var fileFullPathEnc = FileSystemPathEncoder.EncodeFilePath( fileFullPath );

                    if ( thisProductPhysicalFiles.Contains( fileFullPathEnc ) )
                    {
                        continue;
                    }

                    // The hash is computed once per new file and reused for every comparison
                    // below.
                    var fileHash = FileUtils.GenerateMD5HashHex( fileFullPath );

                    var dbFile = new Products_UserItems();
                    dbFile.FullPath = fileFullPath;
                    dbFile.FullPathEnc = fileFullPathEnc;
                    dbFile.FileHash = fileHash;

                    // Attempt to match previously downloaded product files
                    var productFiles = thisProductFiles[ Path.GetFileName( fileFullPathEnc ) ].ToList();
                    // Taking the name part of the encoded path matches the encoded-name keys built
                    // above.
                    bool matched = false;

                    if ( productFiles.Any() )
                    {
                        foreach ( var productFile in productFiles )
                        {
                            var comparison = DCWebProductFilesServiceProvider.CompareFiles( fileFullPath, fileHash,
                                productFile );

                            // Each product file that does not compare NOT_EQUAL gets its own
                            // clone. One local file matching two product files therefore gives two
                            // rows with the same path, and the original dbFile is left unlinked.
                            if ( comparison != FileComparison.NOT_EQUAL )
                            {
                                matched = true;
                                var file = dbFile.Clone();
                                file.ProductFile = productFile;
                                file.Product = thisProduct;
                            }
                        }
                    }

                    // Without a match the row keeps a null ProductFile, so
                    // GetProductFileStatusAsync reports it as UserAdded.
                    if ( !matched )
                    {
                        dbFile.Product = thisProduct;
                    }
                }

                commandContext.SaveChanges();

                // The event lists every requested path, including those skipped as already linked.
                MessageBus.PublishEvent( new UserFilesAddedToProduct( product.ID,
                    filesFullPaths.Select( p => FilePath.Create( p ) ).ToArray() ) );
            } );
        }

        public Task RemoveUserFilesFromProductAsync( IEnumerable<IWebProductFile> webProductFiles )
        {
            Contract.ForAll( webProductFiles, f => f.IsUserAdded );

            return mWebProductsWorkspaceServiceProvider.StartWorkspaceCommandAsync( commandContext =>
            {
                ICommonDataProvider<Product> productsProvider = commandContext.GetDataProviderFor<Product>();
                ICommonDataProvider<Products_UserItems> filesProvider = commandContext.GetDataProviderFor<Products_UserItems>();

                // Removed paths are grouped by product ID, so one event is published per product.
                var productsMap = new DictionaryOfList<long, FilePath>( false );

                foreach ( var productFile in webProductFiles )
                {
                    // Throws if a file is not a DCWebProductFile.
                    var dbfile = ( ( DCWebProductFile ) productFile ).PhysicalFile;
                    var dbProduct = dbfile.Product;
                    productsMap.AddOrUpdate( productFile.ProductID, FilePath.Create( productFile.FullPath ) );

                    // The owning product is attached so that removing the file from its collection
                    // is tracked along with the delete.
                    productsProvider.Attach( dbProduct );
                    dbProduct.PhysicalFiles.Remove( dbfile );
                    filesProvider.Delete( dbfile );
                }

                commandContext.SaveChanges();

                // These events are reached only if SaveChanges returned without throwing.
                foreach ( var kvp in productsMap )
                {
                    MessageBus.PublishEvent( new UserFilesRemovedFromProduct( kvp.Key, kvp.Value ) );
                }
            } );
        }

        private void OnUserLoggedOutEventHandler( object sender, EventArgs e )
        {
            // Cached products are dropped so the next user never sees the previous user's data.
            mProductsCache.Clear();
        }

        private void OnItemFullPathChangedDomainEventHandler( ItemFullPathChanged evnt )
        {
            // Not awaited: the handler returns before the update finishes, and any exception is
            // only logged.
            this.mWebProductsWorkspaceServiceProvider.StartWorkspaceCommandAsync( webProductsCmdContext =>
            {
                var newFilePath = evnt.Item.FilePath;
                var oldFilePath = evnt.OldItemPath;
                var filesProvider = webProductsCmdContext.GetDataProviderFor<Products_UserItems>();

                // Every record with the old path is moved, including those cloned from one local
                // file for several product files.
                var dbProductFiles = filesProvider.Find(
                    f => f.FullPathEnc == oldFilePath.FullPathEnc ).ToList();

                if ( dbProductFiles.Any() )
                {
                    foreach ( var dbProductFile in dbProductFiles )
                    {
                        // Each matching row gets the same new path.
                        dbProductFile.ChangeFullPath( newFilePath.FullPath );
                    }
                    webProductsCmdContext.SaveChanges();
                }
            } ).ContinueOnDefaultContext()
               .OnError( ( ex ) => Log.Error( ex, "Error while updating item physical files paths" ) );
        }

        private void OnRepositoryFullPathChangedDomainEventHandler( RepositoryFullPathChanged evnt )
        {
            mWebProductsWorkspaceServiceProvider.StartWorkspaceCommandAsync( webProductsCmdContext =>
            {
                var repositoryPath = evnt.Repository.DirectoryPath.FullPath;
                var filesProvider = webProductsCmdContext.GetDataProviderFor<Products_UserItems>();

                // Prefix match on the encoded path; the encoded folder path ends with a separator,
                // so a sibling folder whose name starts with the old folder name does not match.
                var files = filesProvider.Find( f => f.FullPathEnc.StartsWith( evnt.OldRepositoryPath.FullPathEnc ) );

                if ( files.Any() )
                {
                    // The cut point is the length of the old unencoded folder path. For example,
                    // old C:\Repo, new D:\Repo2 and file C:\Repo\sub\a.txt give \sub\a.txt.
                    // Trimming separators leaves sub\a.txt, and combining gives
                    // D:\Repo2\sub\a.txt.
                    var trimIndex = evnt.OldRepositoryPath.FullPath.Length;

                    foreach ( var file in files )
                    {
                        var relativePath = file.FullPath.Substring( trimIndex )
                            .Trim( Path.DirectorySeparatorChar );

                        file.ChangeFullPath( Path.Combine( repositoryPath, relativePath ) );
                    }

                    webProductsCmdContext.SaveChanges();
                }
            } ).ContinueOnDefaultContext()
            .OnError( ( ex ) => Log.Error( ex, "Error while updating item physical files paths" ) );
        }
    }
}
