namespace Connecter.Model.BusinessObjects.WebProducts
{
    /// <summary>
    /// Property names used as keys for web product external properties.
    /// </summary>
    public static class WebProductProperties
    {
        /// <summary>
        /// Product's files collection
        /// Type: IFileCollection
        /// </summary>
        public static readonly string ProductFiles = "ProductFiles";
    }
}
