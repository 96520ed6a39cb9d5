/*
 * Declares the client's calls to the REST service for users, product metadata, galleries, files,
 * purchases, updates, notifications, categories and resource packages, plus unlinking and image
 * downloads. The Session property exposes the ISession obtained at login. Most queries come in
 * pairs: one form without a user ID and one that takes an explicit userID.
 */
using System.Collections.Generic;
using sybelio.api.Rest.Data.Items;
using sybelio.api.Rest.Web;

namespace sybelio.api.Rest
{
    /// <summary>
    /// Provides API support.
    /// </summary>
    public interface IRestAPI
    {
        /// <summary>
        /// Rest-API session. (obtained after login)
        /// </summary>
        ISession Session { get; }

        /// <summary>
        /// Gets UserInfo about the connected user.
        /// </summary>
        /// <returns>Connected user or null</returns>
        UserInfo GetUserInfo();
        /// <summary>
        /// This overload takes an explicit user ID, while the parameterless form above returns the
        /// connected user or null.
        /// </summary>
        UserInfo GetUserInfo(long userID);
        ProductMetadata GetProductMetadata(long productID, string locale);
        /// <summary>
        /// This is the batch form of the single-product lookup, and the one locale applies to every
        /// ID in the array.
        /// </summary>
        IEnumerable<ProductMetadata> GetProductMetadata(long[] productIDs, string locale);
        ProductGallery GetGallery(long productID);
        IEnumerable<Notification> GetNotifications();
        /// <summary>
        /// The int timestamp overloads sit beside the unfiltered ones; the declaration alone does
        /// not say how the timestamp narrows the results.
        /// </summary>
        IEnumerable<Notification> GetNotifications(int timestamp);
        IEnumerable<Notification> GetUserNotifications(long userID);
        IEnumerable<Notification> GetUserNotifications(long userID, int timestamp);
        IEnumerable<ProductGallery> GetGaleries(long[] productIDs);
        IEnumerable<ProductFile> GetProductFiles(long productID);
        IEnumerable<ProductFile> GetProductFiles(long[] productIDs);
        IEnumerable<ProductFile> GetDownloadedFiles();
        IEnumerable<ProductFile> GetDownloadedFiles(long userID);
        /// <summary>
        /// startIndex and maxResults page through the results; the shorter overloads take no paging
        /// arguments.
        /// </summary>
        IEnumerable<ProductFile> GetDownloadedFiles(int startIndex, int maxResults);
        IEnumerable<ProductFile> GetDownloadedFiles(long userID, int startIndex, int maxResults);
        IEnumerable<ProductInfo> GetPurchasedProducts();
        IEnumerable<ProductInfo> GetPurchasedProducts(long userID);
        IEnumerable<ProductInfo> GetPurchasedProducts(int startIndex, int maxResults);
        IEnumerable<ProductInfo> GetPurchasedProducts(long userID, int startIndex, int maxResults);
        /// <summary>
        /// This takes full ProductInfo records rather than product IDs, unlike the other batch
        /// queries.
        /// </summary>
        IEnumerable<ProductUpdate> GetProductUpdates(ProductInfo[] products);
        IEnumerable<ProductUpdate> GetProductUpdates(long userID, ProductInfo[] products);
        IEnumerable<Category> GetCategories(string locale);
        IEnumerable<ResourcePackage> GetResourcePackages(string locale);

        void SendUnlink();
        void SendUnlink(long userID);

        /// <summary>
        /// Images can be downloaded into a byte array in memory or into a directory given by its
        /// full path, which is not a file path.
        /// </summary>
        byte[] DownloadImage(string url);
        void DownloadImageToDirectory(string url, string directoryFullPath);
    }
}
