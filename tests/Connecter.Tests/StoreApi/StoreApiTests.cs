using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using sybelio.api.Exceptions;
using sybelio.api.Rest;
using sybelio.api.Rest.DC;
using sybelio.api.Rest.Data.Items;
using sybelio.api.Rest.Exceptions;
using sybelio.api.Rest.Web;
using sybelio.api.Rest.Web.OAuth;
using StoreServer;
using Xunit;

namespace Connecter.Tests.StoreApi
{
    /// <summary>
    /// The store client (DcRestAPI) against the local store server stand-in, reached through the
    /// client's own url provider.
    /// </summary>
    public class StoreApiTests : IDisposable
    {
        readonly StoreRestServer mServer = new StoreRestServer("key", "secret");
        readonly StoredLogins mLogins = new StoredLogins();
        readonly StoreUser mUser;
        readonly DcRestAPI mApi;
        // The session's user ID is the program's own key of its user, the local user row's ID
        // (DCWebAccountManager, LoginCredentialsDataProvider), not the store's user ID (7).
        const string LocalUserID = "1";

        public StoreApiTests()
        {
            WebRequesDefaultSettings.DefaultTimeoutCount = 10000;
            mUser = new StoreUser { userID = 7, name = "Ada", username = "ada", password = "pw" };
            mServer.Users.Add(mUser);
            mApi = new DcRestAPI(new DcUrlProviderBase(mServer.RestUrl, mServer.OAuthUrl), mLogins);
        }

        public void Dispose()
        {
            mServer.Dispose();
        }

        StoreProduct AddProduct(long id, int timestamp, bool purchased = true)
        {
            var product = new StoreProduct { productID = id, productGUID = "g" + id, timestamp = timestamp };
            product.texts["en"] = new[] { "Chair " + id, "A chair" };
            product.files.Add(new StoreFile { productID = id, productGUID = "g" + id, fileName = "chair" + id + ".max", fileSize = 100 + id, resourcePackageID = 3 });
            mServer.Products.Add(product);
            if (purchased) mUser.purchased.Add(id);
            return product;
        }

        void LogIn(string password = "pw")
        {
            mApi.Session.WebAuthorizationRequestedEvent += (s, e) => e.Params[OAuthLoginParams.USER_CREDENTIALS] = new UserCredentials("ada", password);
            mApi.Session.WebAuthorizationAcquiredEvent += (s, e) => e.Params[OAuthLoginParams.USER_ID] = LocalUserID;
            Assert.Equal(password == "pw", mApi.Session.LogIn());
        }

        [Fact]
        public void LogIn_GetsTokenAndReadsUserInfo()
        {
            LogIn();

            Assert.True(mApi.Session.IsLoggedIn);
            Assert.Equal(LocalUserID, mApi.Session.UserID);
            var info = mApi.GetUserInfo();
            Assert.Equal(7, info.userID);
            Assert.Equal("Ada", info.name);
        }

        [Fact]
        public void LogIn_WrongPassword_EndsUnauthorizedWithoutToken()
        {
            OAuth1SessionLoggerResult result = null;
            mApi.Session.EndSessionLogInEvent += (s, e) => result = e.Result;

            LogIn("wrong");

            Assert.False(mApi.Session.IsLoggedIn);
            Assert.Equal(OAuth1SessionLoginStatus.InvalidCredentials, result.Status);
            Assert.Throws<RestAPISessionException>(() => mApi.GetUserInfo());
        }

        [Fact]
        public void LogIn_AcquiredHandlerGivesNoUserID_FailsWithoutToken()
        {
            OAuth1SessionLoggerResult result = null;
            mApi.Session.EndSessionLogInEvent += (s, e) => result = e.Result;
            mApi.Session.WebAuthorizationRequestedEvent += (s, e) => e.Params[OAuthLoginParams.USER_CREDENTIALS] = new UserCredentials("ada", "pw");
            mApi.Session.WebAuthorizationAcquiredEvent += (s, e) => { };

            Assert.False(mApi.Session.LogIn());

            Assert.False(mApi.Session.IsLoggedIn);
            Assert.Equal(OAuth1SessionLoginStatus.Failed, result.Status);
        }

        [Fact]
        public void TryLogIn_UsesStoredToken_AndSignaturesWithWrongSecretAreRefused()
        {
            mServer.Tokens["tok"] = Tuple.Create(mUser, "sec");
            mLogins.Stored = new LoginCredentials(LocalUserID, WebServers.DC, null, "tok", "sec");

            Assert.True(mApi.Session.TryLogIn());
            Assert.Equal("Ada", mApi.GetUserInfo().name);

            var other = new DcRestAPI(new DcUrlProviderBase(mServer.RestUrl, mServer.OAuthUrl), new StoredLogins());
            other.Session.Initialize(new LoginCredentials(LocalUserID, WebServers.DC, null, "tok", "not-the-secret"));
            var ex = Assert.Throws<RestAPIServerException>(() => other.GetUserInfo());
            Assert.Equal(HttpStatusCode.Unauthorized, ex.StatusCode);
            Assert.Equal((int)ErrorCode.UNAUTHORIZED, ex.ErrorCode);
        }

        [Fact]
        public void PurchasedProducts_AreReadPageByPage()
        {
            for (int i = 1; i <= 230; i++) AddProduct(i, 1000 + i);
            LogIn();

            var all = mApi.GetPurchasedProducts().ToList();
            Assert.Equal(Enumerable.Range(1, 230).Select(i => (long)i), all.Select(p => p.productID));
            Assert.Equal(1230, all.Last().timestamp);
            Assert.Equal(new[] { "limit=100&cursor=0", "limit=100&cursor=100", "limit=100&cursor=200" }, PageCalls("rest/account/1/products"));

            mServer.Calls.Clear();
            var window = mApi.GetPurchasedProducts(5, 120).ToList();
            Assert.Equal(Enumerable.Range(6, 120).Select(i => (long)i), window.Select(p => p.productID));
            Assert.Equal(new[] { "limit=100&cursor=5", "limit=20&cursor=105" }, PageCalls("rest/account/1/products"));
        }

        [Fact]
        public void DownloadedFiles_OfTheAccount()
        {
            for (int i = 1; i <= 3; i++) mUser.downloaded.Add(AddProduct(i, 1).files[0]);
            LogIn();

            var files = mApi.GetDownloadedFiles(7L).ToList();

            Assert.Equal(new[] { "chair1.max", "chair2.max", "chair3.max" }, files.Select(f => f.fileName));
            Assert.Equal(101, files[0].fileSize);
        }

        [Fact]
        public void ProductData_MetadataGalleriesAndFiles()
        {
            var chair = AddProduct(11, 1);
            chair.texts["de"] = new[] { "Stuhl", "Ein Stuhl" };
            chair.categoryIDs.Add(4);
            chair.gallery.Add(new StoreImage { index = 0, small = "s.jpg", large = "l.jpg" });
            chair.files[0].fileHashes.Add("abc");
            AddProduct(12, 1);
            LogIn();

            var metadata = mApi.GetProductMetadata(new long[] { 11, 12 }, "en").ToDictionary(m => m.productID);
            var galleries = mApi.GetGaleries(new long[] { 11, 12 }).ToDictionary(g => g.productID);
            var files = mApi.GetProductFiles(new long[] { 11, 12 }).ToLookup(f => f.productID);

            Assert.Equal("Chair 12", metadata[12].name);
            Assert.Equal(new long[] { 4 }, metadata[11].categoryIDs);
            Assert.Equal(3, metadata[11].resourcePackages.Single().resourcePackageID);
            Assert.Equal("l.jpg", galleries[11].gallery.Single().large);
            Assert.Equal("chair12.max", files[12].Single().fileName);
            Assert.Equal("Stuhl", mApi.GetProductMetadata(11, "de").name);
            Assert.Equal(new[] { "abc" }, mApi.GetProductFiles(11).Single().fileHashes);
            Assert.Equal("s.jpg", mApi.GetGallery(11).gallery[0].small);
        }

        [Fact]
        public void ProductUpdates_OnlyForNewerProducts()
        {
            var newer = AddProduct(21, 500);
            newer.changes[300] = "old fix";
            newer.changes[500] = "new textures";
            AddProduct(22, 100);
            LogIn();

            var updates = mApi.GetProductUpdates(new[] { new ProductInfo(21, "g21", 400), new ProductInfo(22, "g22", 100) }).ToList();

            var update = Assert.Single(updates);
            Assert.Equal(21, update.productID);
            Assert.Equal(500, update.timestamp);
            Assert.Equal(new[] { "new textures" }, update.changes);
        }

        [Fact]
        public void CategoriesAndResourcePackages_OfTheLocale_WithSignedEncodedParameter()
        {
            const string locale = "pt BR/ä&x";
            mServer.Categories.Add(new StoreCategory { locale = locale, categoryID = 4, name = "Cadeiras" });
            mServer.Categories.Add(new StoreCategory { locale = "en", categoryID = 4, name = "Chairs" });
            mServer.ResourcePackages.Add(new StoreResourcePackage { locale = locale, packageID = 3, name = "3ds Max", extensions = "max|3ds" });
            LogIn();

            Assert.Equal("Cadeiras", mApi.GetCategories(locale).Single().name);
            Assert.Equal("max|3ds", mApi.GetResourcePackages(locale).Single().extensions);
        }

        [Fact]
        public void Notifications_SinceTimestamp()
        {
            mUser.notifications.Add(new StoreNotification { message = "sale", created = 10 });
            mUser.notifications.Add(new StoreNotification { message = "new chair", created = 20 });
            LogIn();

            Assert.Equal(2, mApi.GetNotifications().Count());
            Assert.Equal("new chair", mApi.GetNotifications(15).Single().message);
        }

        [Fact]
        public void DownloadImage_ToMemoryAndDirectory()
        {
            mServer.Images["p/11/preview.jpg"] = new byte[] { 1, 2, 3 };
            string dir = Path.Combine(Path.GetTempPath(), "storeapi-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                Assert.Equal(new byte[] { 1, 2, 3 }, mApi.DownloadImage(mServer.ImagesUrl + "p/11/preview.jpg"));
                mApi.DownloadImageToDirectory(mServer.ImagesUrl + "p/11/preview.jpg", dir);
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(dir, "preview.jpg")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Unlink_RevokesTheToken()
        {
            LogIn();

            mApi.SendUnlink();

            var ex = Assert.Throws<RestAPIServerException>(() => mApi.GetUserInfo());
            Assert.Equal(HttpStatusCode.Unauthorized, ex.StatusCode);
        }

        [Fact]
        public void Errors_ServerRepliesMapToRestAPIServerException_NoConnectionStaysWebException()
        {
            LogIn();

            var notFound = Assert.Throws<RestAPIServerException>(() => mApi.GetProductMetadata(99, "en"));
            Assert.Equal(HttpStatusCode.NotFound, notFound.StatusCode);
            Assert.Equal(WebServers.DC, notFound.Server);

            mServer.Dispose();
            Assert.Throws<WebException>(() => mApi.GetUserInfo());
        }

        IEnumerable<string> PageCalls(string path)
        {
            return mServer.Calls.Where(c => c.StartsWith("GET " + path + "?", StringComparison.Ordinal))
                                .Select(c => c.Substring(c.IndexOf('?') + 1))
                                .Select(q => string.Join("&", q.Split('&').OrderBy(p => p.StartsWith("cursor") ? 1 : 0)));
        }

        class StoredLogins : ILoginCredentialsDataProvider
        {
            public ILoginCredentials Stored = new LoginCredentials();

            public ILoginCredentials GetLoginDetails(string userID, string siteName)
            {
                return Stored;
            }

            public bool DeleteLoginDetails(string userID)
            {
                Stored = new LoginCredentials();
                return true;
            }
        }
    }
}
