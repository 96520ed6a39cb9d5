namespace sybelio.api.Rest.Data.Items {
    /// <summary>
    /// Class that represents an image of a product gallery.
    /// </summary>
    public class GalleryImage {
        /// <summary>
        /// Plain data holder; index stays 0 and the four image strings stay null until assigned.
        /// </summary>
        public int index { get; set; }
        public string small { get; set; }
        public string medium { get; set; }
        public string large { get; set; }
        public string zoom { get; set; }
    }
}
