using System.Collections.Generic;

namespace sybelio.api.Rest.Data.Items {
    /// <summary>
    /// Class that represents a product gallery.
    /// </summary>
    public class ProductGallery : ProductItemBase {
        /// <summary>
        /// Stores the locale of the gallery.
        /// </summary>
        public string locale { get; set; }
        /// <summary>
        /// Stores the unique GUID of the product.
        /// </summary>
        public string productGUID { get; set; }
        /// <summary>
        /// Stores the ID of the preview image.
        /// </summary>
        public int previewID { get; set; }
        /// <summary>
        /// Stores all image that are part of this gallery.
        /// </summary>
        public List<GalleryImage> gallery { get; private set; }

        /// <summary>
        /// gallery has a private setter, so it is created once here and is never null; callers add
        /// images to this list. previewID stays 0 until set.
        /// </summary>
        public ProductGallery()
            : base() {
            gallery = new List<GalleryImage>();
        }
    }
}
