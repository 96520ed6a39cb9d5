/*
 * Holds the base URLs of the REST endpoints as plain settable strings, covering single products,
 * purchases and downloads, product lists, change notifications, categories and resource packages,
 * user info and unlink. Nothing here validates or combines the addresses; each is stored as given.
 */
namespace sybelio.api.Rest {
    public class RestAPIBaseURLs {
        public string ProductFilesURL { get; set; }
        public string ProductMetadataURL { get; set; }
        public string ProductGalleryURL { get; set; }

        public string PurchasedProductsURL { get; set; }
        public string DownloadedFilesURL { get; set; }

        public string ProductsMetadataURL { get; set; }
        public string ProductsGalleryURL { get; set; }
        public string ProductsFilesURL { get; set; }

        public string NotificationsURL { get; set; }
        public string ProductChangesURL { get; set; }

        public string CategoriesURL { get; set; }
        public string ResourcePackagesURL { get; set; }

        public string UserInfoURL { get; set; }

        public string UnlinkURL { get; set; }

        /// <summary>
        /// Leaves every URL null, so they must be filled in through the property setters.
        /// </summary>
        public RestAPIBaseURLs() { }

        /// <summary>
        /// The arguments are positional and their order differs from the property order, so callers
        /// must follow this list exactly. It starts with the product-list URLs and ends with
        /// categories. UnlinkURL has no parameter and stays null unless it is set separately.
        /// </summary>
        public RestAPIBaseURLs(
            string productsMetadataURL,
            string productsGalleryURL,
            string productsFilesURL,
            string purchasedProductsURL,
            string downloadedFilesURL,
            string productFilesURL,
            string productMetadataURL,
            string productGalleryURL,
            string userInfoURL,
            string notificationsURL,
            string productChangesURL,
            string resourcePackagesURL,
            string categoriesURL
            ) {
            
            ProductsMetadataURL = productsMetadataURL;
            ProductsFilesURL = productsFilesURL;
            ProductsGalleryURL = productsGalleryURL;
            ProductFilesURL = productFilesURL;
            ProductMetadataURL = productMetadataURL;
            ProductGalleryURL = productGalleryURL;
            PurchasedProductsURL = purchasedProductsURL;
            DownloadedFilesURL = downloadedFilesURL;
            NotificationsURL = notificationsURL;
            ProductChangesURL = productChangesURL;
            UserInfoURL = userInfoURL;
            CategoriesURL = categoriesURL;
            ResourcePackagesURL = resourcePackagesURL;
        }
    }
}
