using System.Collections.Generic;

namespace sybelio.api.Rest.Data.Items {
    /// <summary>
    /// Class represents the return type of a get product update request. It holds the product information and all changes and messages.
    /// </summary>
    public class ProductUpdate : ProductInfo {
        /// <summary>
        /// Unlike the lists in other items, these have public setters and stay null until assigned.
        /// </summary>
        public List<string> changes { get; set; }
        public List<Message> messages { get; set; }
    }
}
