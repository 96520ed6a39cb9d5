namespace Connecter.Model
{
    /// <summary>
    /// Contains names of properties for model data
    /// </summary>
    public static class ModelFileFormatDataProperties
    {
        /// <summary>
        /// The renderer.
        /// </summary>
        public static readonly string Renderer = "Renderer";
    }
}
