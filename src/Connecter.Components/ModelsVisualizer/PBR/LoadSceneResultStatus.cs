namespace Connecter.Components.ModelsVisualizer.PBR
{                                        
    /// <summary>
    /// None is 0 and comes before Successful, so a default status means no result rather than
    /// success.
    /// </summary>
    internal enum LoadSceneResultStatus
    {
        /// <summary>
        /// No result is available.
        /// </summary>
        None,
        /// <summary>
        /// Successfully loaded the scene.
        /// </summary>
        Successful,
        /// <summary>
        /// Missing scene. This can happen for example when scene's texture files
        /// are missing or when there is a missing parameter through the whole stack.
        /// </summary>
        SceneNotAvailable,
        /// <summary>
        /// The scene is not supported.
        /// </summary>
        UnsupportedScene,
        /// <summary>
        /// An unexpected error occured during processing.
        /// </summary>
        UnexpectedError
    }
}
