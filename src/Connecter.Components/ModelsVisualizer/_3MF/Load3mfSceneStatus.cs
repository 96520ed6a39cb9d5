using Sybelio.Graphics;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer._3MF
{
    /// <summary>
    /// Outcome of loading a 3MF scene: success, scene not available, or an invalid file.
    /// </summary>
    internal enum Load3mfSceneStatus
    {
        Successful,
        SceneNotAvailable,
        Invalid3mfFile,
    }
}
