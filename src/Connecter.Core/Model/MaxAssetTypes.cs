namespace Connecter.Model
{
    /// <summary>
    /// Asset type names are lowercase string constants. Matching against them should use these
    /// exact values.
    /// </summary>
    public static class MaxAssetTypes
    {
        /// <summary>
        /// A bitmap file.
        /// </summary>
        public const string Bitmap = "bitmap";

        /// <summary>
        /// A file referenced by the Max scene, e.g. model, texture, etc.
        /// </summary>
        public const string XRef = "xref";

        /// <summary>
        /// A file which is linked by current file via max data link, e.g. video, text file, etc. 
        /// </summary>
        public const string ExternalLink = "externallink";

        /// <summary>
        /// The extra asset type. Can be a bitmap referenced by a max file etc.
        /// </summary>
        public const string Other = "other";
    }
}
