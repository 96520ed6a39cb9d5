namespace Connecter.Model
{
    /// <summary>
    /// Default lets the generator choose how transparency is treated.
    /// </summary>
    public enum ImageTransparencyOptions
    {
        Default = 0,

        UseTransparentBackgound,

        /// <summary>
        /// Black recomended as the color to pad with
        /// </summary>
        UseSolidColorBackground
    }
}
