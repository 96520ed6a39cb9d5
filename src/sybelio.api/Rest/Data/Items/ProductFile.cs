using System.Collections.Generic;

namespace sybelio.api.Rest.Data.Items {
    /// <summary>
    /// Base class that is defined for all items that are only associated with a products ID 
    /// that is defined in the class <see cref="ProductItemBase"/>.
    /// </summary>
    public class ProductItemBase {
        /// <summary>
        /// Stores the products unique ID.
        /// </summary>
        public long productID { get; set; }
    }
    /// <summary>
    /// Class represents an file entry of a product on server. Used when downloading.
    /// </summary>
    public class ProductFile : ProductItemBase {
        /// <summary>
        /// Stores the products unique GUID.
        /// </summary>
        public string productGUID { get; set; }
        /// <summary>
        /// Stores the products file name that is associated with this file.
        /// </summary>
        public string fileName { get; set; }
        /// <summary>
        /// Stores the size of the products file in bytes.
        /// </summary>
        public long fileSize { get; set; }
        /// <summary>
        /// Stores the ID of the resource package this files belongs to.
        /// </summary>
        public long resourcePackageID { get; set; }
        /// <summary>
        /// Stores all hashes associated with the file.
        /// </summary>
        public List<string> fileHashes { get; private set; }

        /// <summary>
        /// fileHashes has a private setter and is only assigned here, so every instance starts with
        /// an empty, non-null list that callers fill in place. productID, fileSize and
        /// resourcePackageID stay 0 until set.
        /// </summary>
        public ProductFile()
            : base() {
            fileHashes = new List<string>();
        }
    }
}
