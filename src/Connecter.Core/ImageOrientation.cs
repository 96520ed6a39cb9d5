namespace Connecter
{
    /// <summary>
    /// The orientation of an image
    /// </summary>
    public enum ImageOrientation
    {
        /// <summary>
        /// The explicit values may be stored, so they should not be renumbered.
        /// </summary>
        Portrait = 0,
        Landscape = 1,
        Square = 2
    }
}
