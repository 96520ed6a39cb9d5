namespace Connecter.Model
{
    /// <summary>
    /// [Important] Values in these enums are stored in UserSettings db
    /// If values in these enums are changed they must be converted on upgrade of the program
    /// </summary>
    public enum ItemsSupplyElementType
    {
        /// <summary>
        /// Stored in user settings, so numbers must stay fixed.
        /// </summary>
        Stack = 0,
        SupplyResult = 1
    }
}
