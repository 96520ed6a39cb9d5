/*
 * Maps string keys to DC server endpoint URLs. DcUrlKeys holds the key strings. DcUrlProviderBase
 * builds every URL once in its constructor by appending fixed path segments to a REST base and an
 * OAuth base, then stores them in a dictionary that getUrl reads. The two subclasses differ only
 * in the pair of bases they pass, and only the live one is exported for MEF composition as the
 * IUrlProvider.
 */
using sybelio.api.Rest.Utility;
using System.Collections.Generic;
using System.ComponentModel.Composition;


namespace sybelio.api.Rest.DC
{
    /// <summary>
    /// Keys are matched as exact strings against the provider's dictionary, so each value must be
    /// distinct: adding a duplicate in the constructor would make Dictionary.Add throw
    /// ArgumentException.
    /// </summary>
    public static class DcUrlKeys
    {
        #region Keys

        public static readonly string ProductFiles = "DcProductFiles";
        public static readonly string ProductMetadata = "DcProductMetadata";
        public static readonly string ProductGallery = "DcProductGallery";
        public static readonly string ProductsFiles = "DcProductsFiles";
        public static readonly string ProductsMetadata = "DcProductsMetadata";
        public static readonly string ProductsGallery = "DcProductsGallery";
        public static readonly string PurchasedProducts = "DcPurchasedProducts";
        public static readonly string DownloadedFiles = "DcDownloadedFiles";
        public static readonly string UserInfo = "DcUserInfo";
        public static readonly string Notifications = "DcNotifications";
        public static readonly string ProductChanges = "DcProductChanges";
        public static readonly string RequestToken = "DcRequestToken";
        public static readonly string AccessToken = "DcAccessToken";
        public static readonly string Authorization = "DcAuthorization";
        public static readonly string Categories = "Categories";
        public static readonly string ResourcePackages = "ResourcePackages";
        public static readonly string Unlink = "Unlink";
        #endregion
    }

    /// <summary>
    /// Represents the DC server URLs provider.
    /// </summary>
    public class DcUrlProviderBase : IUrlProvider
    {
        #region Constructor

        /// <summary>
        /// Initializes the <see cref="DcUrlProviderBase" /> class.
        /// </summary>
        /// <param name="urlBase">The URL base.</param>
        /// <param name="OAuthUrlBase">The OAuth URL base.</param>
        public DcUrlProviderBase(string urlBase, string OAuthUrlBase)
        {
            // The product and account formats keep a literal {0} placeholder that is not filled
            // here; the products and common formats have none. With a REST base of B/, the product
            // metadata URL becomes B/product/{0}/metadata and the products metadata URL becomes
            // B/products/metadata. The bases are concatenated as given, so they need a trailing
            // slash.
            string productURLFmt = urlBase + "product/{0}/";
            string productsURLFmt = urlBase + "products/";
            string accountURLFmt = urlBase + "account/{0}/";
            string commonURLFmt = urlBase + "common/";

            m_productFilesURL = productURLFmt + "files";
            m_productMetadataURL = productURLFmt + "metadata";
            m_productGalleryURL = productURLFmt + "gallery";

            m_productsFilesURL = productsURLFmt + "files";
            m_productsMetadataURL = productsURLFmt + "metadata";
            m_productsGalleryURL = productsURLFmt + "gallery";

            m_purchasedProductURL = accountURLFmt + "products";
            m_downloadedFilesURL = accountURLFmt + "files";
            m_userInfoURL = accountURLFmt + "info";
            m_notificationsURL = accountURLFmt + "notifications";

            // The change feed hangs off the collection-level products path rather than the
            // per-product one, so it has no placeholder.
            m_productChangesURL = productsURLFmt + "changes";

            // The OAuth endpoints use the second base, so the OAuth host can differ from the REST
            // host.
            m_requestTokenURL = OAuthUrlBase + "request_token";
            m_authorizationURL = OAuthUrlBase + "authorize_connecter";
            m_accessTokenURL = OAuthUrlBase + "access_token";

            m_categoriesURL = commonURLFmt + "categories";
            m_resourcePackagesURL = commonURLFmt + "resourcePackages";

            // Registration order does not matter, but only keys added to the dictionary can be
            // answered by getUrl; a URL built but never added is unreachable through the
            // interface.
            m_urls.Add(DcUrlKeys.ProductFiles, m_productFilesURL);
            m_urls.Add(DcUrlKeys.ProductMetadata, m_productMetadataURL);
            m_urls.Add(DcUrlKeys.ProductGallery, m_productGalleryURL);
            
            m_urls.Add(DcUrlKeys.ProductsFiles, m_productsFilesURL);
            m_urls.Add(DcUrlKeys.ProductsMetadata, m_productsMetadataURL);
            m_urls.Add(DcUrlKeys.ProductsGallery, m_productsGalleryURL);

            m_urls.Add(DcUrlKeys.PurchasedProducts, m_purchasedProductURL);
            m_urls.Add(DcUrlKeys.DownloadedFiles, m_downloadedFilesURL);
            m_urls.Add(DcUrlKeys.UserInfo, m_userInfoURL);
            m_urls.Add(DcUrlKeys.Notifications, m_notificationsURL);

            m_urls.Add(DcUrlKeys.ProductChanges, m_productChangesURL);

            m_urls.Add(DcUrlKeys.AccessToken, m_accessTokenURL);
            m_urls.Add(DcUrlKeys.RequestToken, m_requestTokenURL);
            m_urls.Add(DcUrlKeys.Authorization, m_authorizationURL);

            m_urls.Add(DcUrlKeys.ResourcePackages, m_resourcePackagesURL);
            m_urls.Add(DcUrlKeys.Categories, m_categoriesURL);

            // Built and registered after the others, from the account format, so it also carries
            // the {0} placeholder.
            m_unlinkURL = accountURLFmt + "unlink";
            m_urls.Add(DcUrlKeys.Unlink, m_unlinkURL);
        }

        #endregion

        #region Methods

        /// <summary>Gets the URL of the corresponding given key</summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public string getUrl(string key)
        {
            // An unknown key returns null instead of throwing, while a null key makes ContainsKey
            // throw ArgumentNullException.
            if(m_urls.ContainsKey(key))
            {
                return m_urls[key];
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region Members

        // DC URLs
        private string m_productFilesURL;
        private string m_productMetadataURL;
        private string m_productGalleryURL;

        private string m_productsFilesURL;
        private string m_productsMetadataURL;
        private string m_productsGalleryURL;

        private string m_purchasedProductURL;
        private string m_downloadedFilesURL;
        private string m_userInfoURL;
        private string m_notificationsURL;

        private string m_productChangesURL;

        // oauth urls
        private string m_requestTokenURL;
        private string m_authorizationURL;
        private string m_accessTokenURL;

        // common categories url
        private string m_categoriesURL;

        // common resourcePackages url
        private string m_resourcePackagesURL;

        private string m_unlinkURL;

        // all the URLs
        protected Dictionary<string, string> m_urls = new Dictionary<string, string>();

        #endregion
    }

    /// <summary>
    /// Represents the live DC server URLs provider.
    /// </summary>
    [Export(typeof(IUrlProvider))]
    public class LiveDcUrlProvider : DcUrlProviderBase
    {
        /// <summary>
        /// Only this provider carries the Export attribute, so it is the one composition supplies
        /// to DcRestAPI's importing constructor.
        /// </summary>
        public LiveDcUrlProvider()
            : base("https://api.modelstore.example/v1/rest/json/",
                   "https://api.modelstore.example/oauth/")
        {
            //empty by design
        }
    }

    /// <summary>
    /// Represents the local DC server URLs provider.
    /// </summary>
    public class LocalDcUrlProvider : DcUrlProviderBase
    {
        /// <summary>
        /// Not exported, so it is used only when constructed directly; it points both bases at a
        /// plain HTTP host.
        /// </summary>
        public LocalDcUrlProvider()
                : base("http://api.local.modelstore.example/v1/rest/json/",
                     "http://api.local.modelstore.example/oauth/")
        {
            //empty by design
        }
    }
}
