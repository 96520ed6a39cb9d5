namespace Connecter.Components.ModelsVisualizer
{                                        
    /// <summary>
    /// Successful is 0, so a default status reads as success. A failure has to be set explicitly.
    /// </summary>
    internal enum TextureLoadStatus
    {
        /// <summary>
        /// Successfully loaded the texture.
        /// </summary>
        Successful,
        /// <summary>
        /// Reading texture's image failed.
        /// </summary>
        ReadingImageFailed,
        /// <summary>
        /// An unexpected error occured during processing.
        /// </summary>
        UnexpectedError
    }
}
