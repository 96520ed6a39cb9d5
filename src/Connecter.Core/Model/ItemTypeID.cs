namespace Connecter.Model
{
    /// <summary>
    /// User-facing labels for item types; Model shows as "3D file" and Scripts shows as the
    /// singular "Script".
    /// </summary>
    public static class ItemTypeDisplayNames
    {
        public const string CAD = "CAD";
        public const string BIM = "BIM";
        public const string Model = "3D file";
        public const string Video = "Video";
        public const string Audio = "Audio";
        public const string Image = "Image";
        public const string Material = "Material";
        public const string Scripts = "Script";
        public const string Other = "Other";
        public const string Unknown = "Unknown";
    }

    /// <summary>
    /// Numeric values identify item types, so existing members must keep their numbers; add new
    /// types with new numbers.
    /// </summary>
    public enum ItemTypeID
    {
        Unknown = 0,
        Model = 1,         // 3D File
        Material = 2,        // Material
        Image = 3,          // Image
        Other = 4,        // Other
        Video = 5,          // Video
        Audio = 6,          // Audio
        BIM = 7,            // BIM
        CAD = 8,            // CAD
        Script = 9,         // Script
        Colors = 10,        // Colors (the file types settings draw a colour border around this type)
    }
}
