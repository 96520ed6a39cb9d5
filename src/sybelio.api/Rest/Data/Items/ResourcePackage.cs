namespace sybelio.api.Rest.Data.Items {
    /// <summary>
    /// Class represents a resource package.
    /// </summary>
    public class ResourcePackage {
        /// <summary>
        /// Stores the resource packages locale.
        /// </summary>
        public string locale { get; set; }
        /// <summary>
        /// Stores the packages id.
        /// </summary>
        public long packageID { get; set; }
        /// <summary>
        /// Stores the packages name.
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// Stores the description of the package.
        /// </summary>
        public string description { get; set; }
        /// <summary>
        /// Stores all extensions pipe delimited.
        /// </summary>
        public string extensions { get; set; }
    }
}
