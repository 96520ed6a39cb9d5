using System.Linq;

namespace sybelio.api.Rest.Data.Items {
    /// <summary>
    /// Class represents the product information stored in the product index. Used to identify products when downloading or updating local data.
    /// </summary>
    public class ProductInfo : ProductItemBase {
        /// <summary>
        /// Stores the unique GUID of the product.
        /// </summary>
        public string productGUID { get; set; }
        /// <summary>
        /// Stores the unix timestamp from the servers product index.
        /// </summary>
        public int timestamp { get; set; }

        /// <summary>
        /// Gives an unset entry: -1 for productID and timestamp, and null for productGUID.
        /// ProductUpdate instances built without arguments start from these values too.
        /// </summary>
        public ProductInfo()
            : this( -1, null, -1 ) {
        }

        public ProductInfo( int pProductID, string pProductGuid, int pTimestamp ) {
            productID = pProductID;
            productGUID = pProductGuid;
            timestamp = pTimestamp;
        }
    }
}
