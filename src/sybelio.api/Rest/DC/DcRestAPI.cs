/*
 * Builds the JSON flavour of the REST client for the DC server. The base class receives a JSON
 * request factory, a JSON object converter and a downloader that shares that factory. This class
 * supplies an OAuth 1 session and a table of endpoint URLs, and fills both from the same injected
 * URL provider. MEF composes the instance through the importing constructor.
 */
using System.ComponentModel.Composition;

using sybelio.api.Exceptions;
using sybelio.api.Extensions;
using sybelio.api.Rest.Data;
using sybelio.api.Rest.Download;
using sybelio.api.Rest.Utility;
using sybelio.api.Rest.Web;
using sybelio.api.Rest.Web.JSON;
using sybelio.api.Rest.Web.OAuth;

namespace sybelio.api.Rest.DC
{
    #region Interface

    /// <summary>
    ///   An interface for the rest API
    /// </summary>
    public interface IDcRestAPI : IRestAPI
    {
        // empty by design
    }

    #endregion

    #region Class

    /// <summary>
    /// An implementation of the DC REST API.
    /// </summary>
    [Export(typeof(IDcRestAPI))]
    public class DcRestAPI : RestAPIBase, IDcRestAPI
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DcRestAPI" /> class.
        /// </summary>
        /// <param name="urlProvider">The URL provider.</param>
        /// <param name="loginCreadentialsProvider">The login credentials provider.</param>
        [ImportingConstructor]
        public DcRestAPI(IUrlProvider urlProvider, ILoginCredentialsDataProvider loginCreadentialsProvider)
            : base(HttpWebRequestFactoryJSON.Instance,
                   new ObjectConverterJSON(),
                   new HttpDownloader(HttpWebRequestFactoryJSON.Instance))
        {
            // The session gets the same URL provider, from which it reads its authorization URL.
            // It also gets the credentials provider, which it later uses to look up and delete
            // stored logins.
            mSession = new DcSession(
                new Consumer(APP_KEY, APP_SECRET),
                urlProvider,
                loginCreadentialsProvider);

            mContentType = "application/json";

            initializeURLs(urlProvider);
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes the URLs.
        /// </summary>
        /// <param name="urlProvider">The URL provider.</param>
        private void initializeURLs(IUrlProvider urlProvider)
        {
            // A fresh table replaces any previous one. Each entry is looked up by key, and a key
            // the provider does not know yields null rather than an error, so a missing endpoint
            // shows up only when that URL is used.
            m_urls = new RestAPIBaseURLs();


            // The request-token and access-token keys are not copied here. Of the OAuth keys, only
            // the authorization one is read, and the session reads it.
            m_urls.ProductsMetadataURL = urlProvider.getUrl(DcUrlKeys.ProductsMetadata);
            m_urls.ProductsGalleryURL = urlProvider.getUrl(DcUrlKeys.ProductsGallery);
            m_urls.ProductsFilesURL = urlProvider.getUrl(DcUrlKeys.ProductsFiles);

            m_urls.ProductFilesURL = urlProvider.getUrl(DcUrlKeys.ProductFiles);
            m_urls.ProductMetadataURL = urlProvider.getUrl(DcUrlKeys.ProductMetadata);
            m_urls.ProductGalleryURL = urlProvider.getUrl(DcUrlKeys.ProductGallery);

            m_urls.ProductChangesURL = urlProvider.getUrl(DcUrlKeys.ProductChanges);

            m_urls.PurchasedProductsURL = urlProvider.getUrl(DcUrlKeys.PurchasedProducts);
            m_urls.DownloadedFilesURL = urlProvider.getUrl(DcUrlKeys.DownloadedFiles);
            m_urls.UserInfoURL = urlProvider.getUrl(DcUrlKeys.UserInfo);
            m_urls.NotificationsURL = urlProvider.getUrl(DcUrlKeys.Notifications);
            m_urls.CategoriesURL = urlProvider.getUrl(DcUrlKeys.Categories);
            m_urls.ResourcePackagesURL = urlProvider.getUrl(DcUrlKeys.ResourcePackages);
            m_urls.UnlinkURL = urlProvider.getUrl(DcUrlKeys.Unlink);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the session.
        /// </summary>
        /// <returns></returns>
        protected override ISession getSession()
        {
            // The base class obtains the session through this override. It is the same instance
            // for the object's lifetime, created in the constructor.
            return mSession;
        }

        #endregion

        #region Members

        private DcSession mSession;

        private static string APP_KEY = "key";
        private static string APP_SECRET = "secret";

        #endregion
    }

    #endregion
}
