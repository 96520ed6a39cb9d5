namespace Connecter.Model
{
    /// <summary>
    /// [Important] Values in these enums are stored in UserSettings db
    /// If values in these enums are changed they must be converted on upgrade of the program
    /// </summary>
    public enum ItemsStackType
    {
        /// <summary>
        /// Values are stored in user settings, so numbers must stay fixed.
        /// </summary>
        ItemName = 0,
        PBRTextures = 1,
        VersionsAndVariants = 2,
        ImageResolution = 3,
        ExternalReferences = 4,
        Other = 5
    }
}
