namespace Connecter.Model
{
    /// <summary>
    /// Contains names of properties for Revit data
    /// </summary>
    public static class RevitFileFormatDataProperties
    {
        /// <summary>
        /// Revits the version.
        /// </summary>
        public static readonly string RevitVersion = "RevitVersion";
    }
}
