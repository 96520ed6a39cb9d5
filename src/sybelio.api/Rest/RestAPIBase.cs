using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using sybelio.api.Exceptions;
using sybelio.api.Rest.Data;
using sybelio.api.Rest.Data.Items;
using sybelio.api.Rest.Download;
using sybelio.api.Rest.Exceptions;
using sybelio.api.Rest.Pagination;
using sybelio.api.Rest.Utility;
using sybelio.api.Rest.Web;

namespace sybelio.api.Rest
{
    /// <summary>
    /// The store calls of IRestAPI over a server's addresses (m_urls, set by the subclass): every
    /// request is signed by the session, replies are read through the object converter, lists of
    /// an account are read page by page, and a failed reply becomes a RestAPIServerException. A
    /// call that gets no reply at all (no connection) throws the WebException as it is.
    /// </summary>
    public abstract class RestAPIBase : IRestAPI
    {
        /// <summary>
        /// Results asked for per page of a paged list.
        /// </summary>
        public const int ITEMS_PER_PAGE = 100;

        /// <summary>
        /// Query parameters of the calls that filter by them.
        /// </summary>
        public const string TIMESTAMP_PARAMETER = "timestamp";
        public const string USER_ID_PARAMETER = "userID";

        protected RestAPIBase(IWebRequestFactory requestFactory, IObjectConverter objectConverter, IDownloader downloader)
        {
            mRequestFactory = requestFactory;
            mObjectConverter = objectConverter;
            mDownloader = downloader;
        }

        #region IRestAPI

        public ISession Session
        {
            get { return getSession(); }
        }

        public UserInfo GetUserInfo()
        {
            return getUserInfo(currentUserID());
        }

        public UserInfo GetUserInfo(long userID)
        {
            return getUserInfo(toText(userID));
        }

        public ProductMetadata GetProductMetadata(long productID, string locale)
        {
            return get<ProductMetadata>(productUrl(m_urls.ProductMetadataURL, productID), localeParameters(locale));
        }

        public IEnumerable<ProductMetadata> GetProductMetadata(long[] productIDs, string locale)
        {
            return post<List<ProductMetadata>>(m_urls.ProductsMetadataURL, productIDs, localeParameters(locale));
        }

        public ProductGallery GetGallery(long productID)
        {
            return get<ProductGallery>(productUrl(m_urls.ProductGalleryURL, productID), new ParameterCollection());
        }

        public IEnumerable<ProductGallery> GetGaleries(long[] productIDs)
        {
            return post<List<ProductGallery>>(m_urls.ProductsGalleryURL, productIDs, new ParameterCollection());
        }

        public IEnumerable<Notification> GetNotifications()
        {
            return getNotifications(currentUserID(), new ParameterCollection());
        }

        public IEnumerable<Notification> GetNotifications(int timestamp)
        {
            return getNotifications(currentUserID(), timestampParameters(timestamp));
        }

        public IEnumerable<Notification> GetUserNotifications(long userID)
        {
            return getNotifications(toText(userID), new ParameterCollection());
        }

        public IEnumerable<Notification> GetUserNotifications(long userID, int timestamp)
        {
            return getNotifications(toText(userID), timestampParameters(timestamp));
        }

        public IEnumerable<ProductFile> GetProductFiles(long productID)
        {
            return get<List<ProductFile>>(productUrl(m_urls.ProductFilesURL, productID), new ParameterCollection());
        }

        public IEnumerable<ProductFile> GetProductFiles(long[] productIDs)
        {
            return post<List<ProductFile>>(m_urls.ProductsFilesURL, productIDs, new ParameterCollection());
        }

        public IEnumerable<ProductFile> GetDownloadedFiles()
        {
            return readPages<ProductFile>(accountUrl(m_urls.DownloadedFilesURL, currentUserID()), 0, int.MaxValue);
        }

        public IEnumerable<ProductFile> GetDownloadedFiles(long userID)
        {
            return readPages<ProductFile>(accountUrl(m_urls.DownloadedFilesURL, toText(userID)), 0, int.MaxValue);
        }

        public IEnumerable<ProductFile> GetDownloadedFiles(int startIndex, int maxResults)
        {
            return readPages<ProductFile>(accountUrl(m_urls.DownloadedFilesURL, currentUserID()), startIndex, maxResults);
        }

        public IEnumerable<ProductFile> GetDownloadedFiles(long userID, int startIndex, int maxResults)
        {
            return readPages<ProductFile>(accountUrl(m_urls.DownloadedFilesURL, toText(userID)), startIndex, maxResults);
        }

        public IEnumerable<ProductInfo> GetPurchasedProducts()
        {
            return readPages<ProductInfo>(accountUrl(m_urls.PurchasedProductsURL, currentUserID()), 0, int.MaxValue);
        }

        public IEnumerable<ProductInfo> GetPurchasedProducts(long userID)
        {
            return readPages<ProductInfo>(accountUrl(m_urls.PurchasedProductsURL, toText(userID)), 0, int.MaxValue);
        }

        public IEnumerable<ProductInfo> GetPurchasedProducts(int startIndex, int maxResults)
        {
            return readPages<ProductInfo>(accountUrl(m_urls.PurchasedProductsURL, currentUserID()), startIndex, maxResults);
        }

        public IEnumerable<ProductInfo> GetPurchasedProducts(long userID, int startIndex, int maxResults)
        {
            return readPages<ProductInfo>(accountUrl(m_urls.PurchasedProductsURL, toText(userID)), startIndex, maxResults);
        }

        public IEnumerable<ProductUpdate> GetProductUpdates(ProductInfo[] products)
        {
            return getProductUpdates(currentUserID(), products);
        }

        public IEnumerable<ProductUpdate> GetProductUpdates(long userID, ProductInfo[] products)
        {
            return getProductUpdates(toText(userID), products);
        }

        public IEnumerable<Category> GetCategories(string locale)
        {
            return get<List<Category>>(m_urls.CategoriesURL, localeParameters(locale));
        }

        public IEnumerable<ResourcePackage> GetResourcePackages(string locale)
        {
            return get<List<ResourcePackage>>(m_urls.ResourcePackagesURL, localeParameters(locale));
        }

        public void SendUnlink()
        {
            sendUnlink(currentUserID());
        }

        public void SendUnlink(long userID)
        {
            sendUnlink(toText(userID));
        }

        public byte[] DownloadImage(string url)
        {
            return mDownloader.Download(url);
        }

        /// <summary>
        /// The file takes the name the url ends with and replaces one of that name.
        /// </summary>
        public void DownloadImageToDirectory(string url, string directoryFullPath)
        {
            string fileName = Path.GetFileName(new System.Uri(url).LocalPath);
            mDownloader.DownloadToFile(url, Path.Combine(directoryFullPath, fileName));
        }

        #endregion

        #region Calls

        private UserInfo getUserInfo(string userID)
        {
            return get<UserInfo>(accountUrl(m_urls.UserInfoURL, userID), new ParameterCollection());
        }

        private IEnumerable<Notification> getNotifications(string userID, ParameterCollection parameters)
        {
            return get<List<Notification>>(accountUrl(m_urls.NotificationsURL, userID), parameters);
        }

        /// <summary>
        /// The server answers for the given products those it holds a newer state of.
        /// </summary>
        private IEnumerable<ProductUpdate> getProductUpdates(string userID, ProductInfo[] products)
        {
            var parameters = new ParameterCollection(Parameter.CreateAndEncodeValue(USER_ID_PARAMETER, userID));
            return post<List<ProductUpdate>>(m_urls.ProductChangesURL, products, parameters);
        }

        private void sendUnlink(string userID)
        {
            var request = mRequestFactory.CreatePostRequest(accountUrl(m_urls.UnlinkURL, userID), new ParameterCollection());
            sendRequest(request);
        }

        /// <summary>
        /// Reads maxResults results from startIndex on, ITEMS_PER_PAGE a request; stops early at
        /// the first page that comes back shorter than asked (the list has no more).
        /// </summary>
        protected List<TResult> readPages<TResult>(string url, int startIndex, int maxResults)
            where TResult : class
        {
            var results = new List<TResult>();
            if (maxResults <= 0)
            {
                return results;
            }

            var reader = new PageReader<TResult>(parameters => get<List<TResult>>(url, parameters),
                                                 startIndex,
                                                 ITEMS_PER_PAGE,
                                                 maxResults);
            while (reader.Read())
            {
                results.AddRange(reader.Results);

                int asked = int.Parse(reader.Parameters[ParamUtils.Parameters.LIMIT], CultureInfo.InvariantCulture);
                if (reader.Results.Count < asked)
                {
                    break;
                }
            }

            return results;
        }

        protected TResponse get<TResponse>(string url, ParameterCollection parameters)
            where TResponse : class
        {
            return send<TResponse>(mRequestFactory.CreateGetRequest(url, parameters));
        }

        /// <summary>
        /// The body goes as the object converter writes it, typed mContentType.
        /// </summary>
        protected TResponse post<TResponse>(string url, object body, ParameterCollection parameters)
            where TResponse : class
        {
            var request = mRequestFactory.CreatePostRequest(url, parameters);
            request.Body = Encoding.UTF8.GetBytes(mObjectConverter.SerializeObject(body));
            request.ContentLength = request.Body.Length;
            request.ContentType = mContentType;

            return send<TResponse>(request);
        }

        protected TResponse send<TResponse>(IWebRequest request)
            where TResponse : class
        {
            string text = sendRequest(request);
            if (string.IsNullOrEmpty(text))
            {
                throw new RestAPIServerException(getSession().Server, (int)ErrorCode.EMPTY_STRING,
                    string.Format("Empty response from {0}", request.Url), HttpStatusCode.OK);
            }

            var result = mObjectConverter.DeserializeObject<TResponse>(text);
            if (result == null)
            {
                throw new RestAPIServerException(getSession().Server, (int)ErrorCode.INVALID_RESPONSE_TEXT,
                    string.Format("Unreadable response from {0}: {1}", request.Url, text), HttpStatusCode.OK);
            }

            return result;
        }

        /// <summary>
        /// Signs and sends the request and gives the reply text. An error reply becomes a
        /// RestAPIServerException carrying its status (as ErrorCode too, e.g. 401 UNAUTHORIZED)
        /// and its text.
        /// </summary>
        protected string sendRequest(IWebRequest request)
        {
            var session = getSession();
            session.Sign(request);

            try
            {
                return request.GetResponseText();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                var response = (HttpWebResponse)ex.Response;
                string detail = string.Empty;
                try
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        detail = reader.ReadToEnd();
                    }
                }
                catch (System.Exception)
                {
                    // the reply has no readable text; the status says enough
                }

                throw new RestAPIServerException(session.Server,
                                                 (int)response.StatusCode,
                                                 string.Format("{0} {1} failed: {2} {3}", request.Method, request.Url, (int)response.StatusCode, detail).Trim(),
                                                 ex,
                                                 response.StatusCode);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The logged in user's ID; calls for "the connected user" need a logged in session.
        /// </summary>
        private string currentUserID()
        {
            var session = getSession();
            if (!session.IsLoggedIn || string.IsNullOrEmpty(session.UserID))
            {
                throw new RestAPISessionException("Session is not logged in!");
            }

            return session.UserID;
        }

        private static string accountUrl(string urlFormat, string userID)
        {
            return string.Format(urlFormat, userID);
        }

        private static string productUrl(string urlFormat, long productID)
        {
            return string.Format(urlFormat, toText(productID));
        }

        private static string toText(long value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private static ParameterCollection localeParameters(string locale)
        {
            return new ParameterCollection(Parameter.CreateAndEncodeValue(ParamUtils.Parameters.LOCALE, locale));
        }

        private static ParameterCollection timestampParameters(int timestamp)
        {
            return new ParameterCollection(Parameter.Create(TIMESTAMP_PARAMETER, timestamp.ToString(CultureInfo.InvariantCulture)));
        }

        #endregion

        /// <summary>
        /// The session that signs this API's requests.
        /// </summary>
        protected abstract ISession getSession();

        #region Members

        protected RestAPIBaseURLs m_urls;
        protected string mContentType;

        protected readonly IWebRequestFactory mRequestFactory;
        protected readonly IObjectConverter mObjectConverter;
        protected readonly IDownloader mDownloader;

        #endregion
    }
}
