using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.DataAccess.WebProducts;
using Connecter.Model;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.Model.WebProducts.DC;
using Connecter.Services;
using Moq;
using sybelio.api.Rest;
using sybelio.api.Rest.DC;
using sybelio.api.Rest.Web;
using StoreServer;
using Xunit;

namespace Connecter.Tests.StoreApi
{
    /// <summary>
    /// The store account's sign-in as the program joins it: the account manager over the store
    /// client (against the store server stand-in), the login kept through the program's own
    /// credentials provider in the web products rows (held in lists here).
    /// </summary>
    public class StoreAuditTests : IDisposable
    {
        readonly StoreRestServer mServer = new StoreRestServer("key", "secret");
        readonly List<Market> mMarkets = new List<Market>();
        readonly List<User> mUsers = new List<User>();
        readonly Mock<IWebProductsWorkspaceServiceProvider> mWorkspace = new Mock<IWebProductsWorkspaceServiceProvider>();
        readonly Mock<IWorkspaceQueryContext> mQuery = new Mock<IWorkspaceQueryContext>();

        public StoreAuditTests()
        {
            WebRequesDefaultSettings.DefaultTimeoutCount = 10000;
            mServer.Users.Add(new StoreUser { userID = 7, name = "Ada", username = "ada", password = "pw" });

            var command = new Mock<IWorkspaceCommandContext>();
            command.Setup(c => c.GetDataProviderFor<Market>()).Returns(Rows(mMarkets).Object);
            command.Setup(c => c.GetDataProviderFor<User>()).Returns(Rows(mUsers).Object);
            command.Setup(c => c.SaveChanges()).Callback(() =>
            {
                foreach (var market in mMarkets.Where(m => m.ID == 0)) market.ID = mMarkets.Max(m => m.ID) + 1;
                foreach (var user in mUsers.Where(u => u.ID == 0)) user.ID = mUsers.Max(u => u.ID) + 1;
            });
            var query = mQuery;
            query.Setup(q => q.GetDataProviderFor<User>()).Returns(() => Rows(mUsers).As<IReadOnlyDataProvider<User>>().Object);

            mWorkspace.Setup(w => w.StartWorkspaceCommand(It.IsAny<Action<IWorkspaceCommandContext>>()))
                .Callback((Action<IWorkspaceCommandContext> a) => a(command.Object));
            mWorkspace.Setup(w => w.StartWorkspaceCommand(It.IsAny<Func<IWorkspaceCommandContext, It.IsAnyType>>()))
                .Returns(new InvocationFunc(call => ((Delegate)call.Arguments[0]).DynamicInvoke(command.Object)));
            mWorkspace.Setup(w => w.StartWorkspaceQuery(It.IsAny<Func<IWorkspaceQueryContext, It.IsAnyType>>()))
                .Returns(new InvocationFunc(call => ((Delegate)call.Arguments[0]).DynamicInvoke(query.Object)));
        }

        public void Dispose()
        {
            mServer.Dispose();
        }

        static Mock<ICommonDataProvider<T>> Rows<T>(List<T> rows) where T : class
        {
            var provider = new Mock<ICommonDataProvider<T>>();
            provider.Setup(p => p.FirstOrDefault(It.IsAny<Expression<Func<T, bool>>>())).Returns((Expression<Func<T, bool>> w) => rows.FirstOrDefault(w.Compile()));
            provider.Setup(p => p.Find(It.IsAny<Expression<Func<T, bool>>>())).Returns((Expression<Func<T, bool>> w) => rows.Where(w.Compile()).ToArray());
            provider.Setup(p => p.Add(It.IsAny<T>())).Callback((T row) => rows.Add(row));
            provider.As<IReadOnlyDataProvider<T>>().Setup(p => p.FirstOrDefault(It.IsAny<Expression<Func<T, bool>>>())).Returns((Expression<Func<T, bool>> w) => rows.FirstOrDefault(w.Compile()));
            provider.As<IReadOnlyDataProvider<T>>().Setup(p => p.Find(It.IsAny<Expression<Func<T, bool>>>())).Returns((Expression<Func<T, bool>> w) => rows.Where(w.Compile()).ToArray());
            return provider;
        }

        [Fact]
        public async Task SigningIn_KeepsTheLoginOnTheStoreMarketItMakes_AndSigningInAgainReusesBoth()
        {
            var api = new DcRestAPI(new DcUrlProviderBase(mServer.RestUrl, mServer.OAuthUrl), new LoginCredentialsDataProvider(mWorkspace.Object));
            // The handlers (login dialog, bound lists) are reached on the dispatcher thread.
            bool onDispatcher = false;
            var raised = new List<string>();
            var dispatcher = new Mock<IDispatcherService>();
            dispatcher.Setup(d => d.Invoke(It.IsAny<Action>())).Callback((Action a) => { onDispatcher = true; a(); onDispatcher = false; });
            var account = new DCWebAccountManager(api, mWorkspace.Object, new DCWebMarketManager(mWorkspace.Object), dispatcher.Object);
            account.WebAuthorizationRequired += (s, e) => { raised.Add("asked " + onDispatcher); e.UserCredentials = new UserCredentials("ada", "pw"); };
            account.LoginProcessFinished += (s, e) => raised.Add(e.Status + " " + onDispatcher);
            account.UserLoggedIn += (s, e) => raised.Add("in " + onDispatcher);
            account.UserLoggedOut += (s, e) => raised.Add("out " + onDispatcher);

            Assert.True(await account.SignInNewUserAsync());

            var market = Assert.Single(mMarkets);
            Assert.Equal(WebServers.DC, market.Name);
            Assert.Single(market.Sellers);
            var user = Assert.Single(mUsers);
            Assert.Same(user, account.LoggedInUser);
            Assert.Same(market, user.Market);
            Assert.Equal("ada", user.Name);
            Assert.False(string.IsNullOrEmpty(user.OauthToken));
            // The store account is read under the session's user ID, the row's own key.
            Assert.Equal(7, user.IDOnWeb);

            await account.LogOutUserAsync();
            Assert.Equal(string.Empty, user.OauthToken);
            Assert.True(await account.SignInNewUserAsync());

            Assert.Single(mMarkets);
            Assert.Same(user, Assert.Single(mUsers));
            Assert.False(string.IsNullOrEmpty(user.OauthToken));
            Assert.Equal(new[] { "asked True", "Success True", "in True", "out True", "asked True", "Success True", "in True" }, raised);
        }

        [Fact]
        public void ProductUpdates_UnlinkTheResourcePackageTheStoreNoLongerLists()
        {
            var storeUser = mServer.Users[0];
            var chair = new StoreProduct { productID = 11, productGUID = "g11" };
            chair.texts["En"] = new[] { "Chair", "A chair" };
            chair.files.Add(new StoreFile { productID = 11, productGUID = "g11", fileName = "chair.max", fileSize = 100, resourcePackageID = 3 });
            mServer.Products.Add(chair);
            mServer.Tokens["tok"] = Tuple.Create(storeUser, "sec");
            var api = new DcRestAPI(new DcUrlProviderBase(mServer.RestUrl, mServer.OAuthUrl), new LoginCredentialsDataProvider(mWorkspace.Object));
            api.Session.Initialize(new sybelio.api.Rest.Web.OAuth.LoginCredentials("1", WebServers.DC, null, "tok", "sec"));

            // Local package IDs and store IDs cross: the kept package (store 3) has local ID 1,
            // the dropped one (store 1) local ID 2.
            var kept = new DCResourcePackage { ID = 1, IDOnWeb = 3 };
            var dropped = new DCResourcePackage { ID = 2, IDOnWeb = 1 };
            var product = new Product { ID = 5, IDOnWeb = 11, Guid = "g11" };
            product.DCResourcePackages.Add(new Products_DCResourcePackages { DCResourcePackage = kept });
            product.DCResourcePackages.Add(new Products_DCResourcePackages { DCResourcePackage = dropped });
            product.ProductFiles.Add(new ProductFile { FileName = "chair.max", DCResourcePackage = kept });
            var command = new Mock<IWorkspaceCommandContext>();
            command.Setup(c => c.GetDataProviderFor<Product>()).Returns(Rows(new List<Product>()).Object);
            mWorkspace.Setup(w => w.StartWorkspaceCommandAsync(It.IsAny<Action<IWorkspaceCommandContext>>()))
                .Returns((Action<IWorkspaceCommandContext> a) => { a(command.Object); return Task.CompletedTask; });
            var packages = new Mock<IReadOnlyDcResourcePackagesDataProvider<DCResourcePackage>>();
            packages.Setup(p => p.GetAll()).Returns(new[] { kept, dropped });
            mQuery.Setup(q => q.GetDataProvider<IReadOnlyDcResourcePackagesDataProvider<DCResourcePackage>>()).Returns(packages.Object);

            new DCWebProductsUpdatesHelper(api, null, new StoreServiceProvider(), mWorkspace.Object)
                .UpdateProductsResources(new WebProduct[] { new DCWebProduct(product, null) }, CancellationToken.None);

            Assert.Same(kept, product.DCResourcePackages.Single().DCResourcePackage);
        }

        [Fact]
        public async Task SearchingWithoutASignedInUser_FindsTheSampleProducts_UnlessSamplesAreHidden()
        {
            var sample = new Product { ID = 3, IDOnWeb = 30, Name = "Oak chair" };
            sample.ProductAttributes.Add(new ProductAttribute { Attribute = WebProductAttributes.Sample, Value = bool.TrueString });
            var cache = new DCWebProductsCache();
            cache.UpdateCache(new[] { new DCWebProduct(sample, null) });

            var shown = await new SearchWebProductsSupplyAction(null, true, "chair", cache, mWorkspace.Object, new StoreServiceProvider()).SupplyAsync(CancellationToken.None);
            var hidden = await new SearchWebProductsSupplyAction(null, false, "chair", cache, mWorkspace.Object, new StoreServiceProvider()).SupplyAsync(CancellationToken.None);

            Assert.Equal("Oak chair", Assert.Single(shown.Results).Result.Name);
            Assert.Empty(hidden.Results);
        }

        /// <summary>
        /// The service provider's store locale and product wrapping (as DCWebProductsServiceProvider
        /// wraps them, without the lazy file checks); the tests call nothing else of it.
        /// </summary>
        class StoreServiceProvider : IDCWebProductsServiceProvider
        {
            public string DCRestApiLocale { get { return "En"; } }
            public DCWebProduct CreateWebProduct(Product product) { return new DCWebProduct(product, null); }
            public IEnumerable<IWebProduct> CreateWebProducts(IEnumerable<Product> products) { throw new NotSupportedException(); }
            public Task<IEnumerable<IWebProduct>> SaveWebProductsToDBAsync(User user, IEnumerable<DCWebProductPartsHolder> webProductsInfo) { throw new NotSupportedException(); }
            public IEnumerable<IWebProduct> SaveWebProductsToDB(IWorkspaceCommandContext commandContext, User user, IEnumerable<DCWebProductPartsHolder> products) { throw new NotSupportedException(); }
            public Task<IEnumerable<IWebProduct>> GetSampleProductsAsync() { throw new NotSupportedException(); }
            public Task<IEnumerable<IWebProduct>> GetOrDownloadUserProductsAsync(User user) { throw new NotSupportedException(); }
            public Task<IEnumerable<IWebProduct>> GetOrDownloadUserProductsAsync(User user, CancellationToken cancellation) { throw new NotSupportedException(); }
            public IEnumerable<DCWebProductPartsHolder> DownloadProductsData(IEnumerable<sybelio.api.Rest.Data.Items.ProductInfo> purchasedProducts, CancellationToken cancellation) { throw new NotSupportedException(); }
        }
    }
}
