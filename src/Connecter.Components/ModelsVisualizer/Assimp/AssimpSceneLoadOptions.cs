/*
 * Choices for what an Assimp scene load does beyond geometry.
 */
using Assimp;
using Connecter.IO;
using Sybelio.FileFormats.Substance;
using Sybelio.Graphics;
using Sybelio.OpenGL;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
    internal enum AssimpSceneLoadOptions
    {
        None,
        LoadSkeleton,
        AssignRenderer,
        /// <summary>
        /// Values run 0 to 3 and there is no Flags attribute; this combined member is its own
        /// value, 3, which equals LoadSkeleton | AssignRenderer.
        /// </summary>
        LoadSkepetonAndAssignRenderer
    }
}
