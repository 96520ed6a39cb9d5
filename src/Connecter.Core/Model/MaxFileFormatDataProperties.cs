namespace Connecter.Model
{
    /// <summary>
    /// Contains names of properties for Max data
    /// </summary>
    public static class MaxFileFormatDataProperties
    {
        /// <summary>
        /// The  version like 2013
        /// </summary>
        public static readonly string MaxVersion = "MaxVersion";
    }
}
