namespace Connecter.Model.BusinessObjects.WebProducts
{
    /// <summary>
    /// Property names for product files; the declared type is noted on each key and must match what
    /// is stored under it.
    /// </summary>
    public static class WebProductFileProperties
    {
        /// <summary>
        /// IProductFile instance
        /// </summary>
        public static readonly string ProductFile = "ProductFile";
        /// <summary>
        /// User added file flag.
        /// Type : bool
        /// </summary>
        public static readonly string IsUserAdded = "IsUserAdded";
        /// <summary>
        /// File size
        /// Type: long
        /// </summary>
        public static readonly string FileSize = "FileSize";
        /// <summary>
        /// Last version of the file matching a physical file on disk
        /// Type: bool
        /// </summary>
        public static readonly string IsLastVersionMatchedToPhysicalFile = "IsLastVersionMatchedToPhysicalFile";
        /// <summary>
        /// Flag indicating the file is matched to an actual physical version
        /// Type : bool
        /// </summary>
        public static readonly string IsMatchedToPhysicalFile = "IsMatchedToPhysicalFile";
    }
}
