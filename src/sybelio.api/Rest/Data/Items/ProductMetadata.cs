using System.Collections.Generic;

namespace sybelio.api.Rest.Data.Items {
    /// <summary>
    /// Pairs a package ID with a size kept as text; nothing here parses or checks the size.
    /// </summary>
    public class ResourcePackageData {
        public long resourcePackageID { get; set; }
        public string size { get; set; }
    }
    /// <summary>
    /// Class that represents the product metadata.
    /// </summary>
    public class ProductMetadata : ProductItemBase {
        /// <summary>
        /// Stores the metadata's locale.
        /// </summary>
        public string locale { get; set; }
        /// <summary>
        /// Stores the products unique GUID.
        /// </summary>
        public string productGUID { get; set; }
        /// <summary>
        /// Stores the products name.
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// Stores the products link.
        /// </summary>
        public string link { get; set; }
        /// <summary>
        /// Stores the products description.
        /// </summary>
        public string description { get; set; }
        public string dimensions { get; set; }
        /// <summary>
        /// Stores all categories ID's the product is a member of.
        /// </summary>
        public List<long> categoryIDs { get; private set; }
        /// <summary>
        /// Stores all resource packages the product is a member of.
        /// </summary>
        public List<ResourcePackageData> resourcePackages { get; private set; }

        /// <summary>
        /// Every string starts empty rather than null and productID is -1, so an unfilled instance
        /// can be read without null checks. Both lists have private setters and are only created
        /// here, so callers add to them in place.
        /// </summary>
        public ProductMetadata()
            : base() {
            productID = -1;
            name = string.Empty;
            locale = string.Empty;
            productGUID = string.Empty;
            description = string.Empty;
            dimensions = string.Empty;
            link = string.Empty;
            categoryIDs = new List<long>();
            resourcePackages = new List<ResourcePackageData>();
        }
    }
}
