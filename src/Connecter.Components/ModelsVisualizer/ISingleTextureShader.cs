using Sybelio.OpenGL;
using System;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Call Activate first, because plain OpenGL uniform setters act on the currently bound
    /// program.
    /// </summary>
    internal interface ISingleTextureShader : ICommonShaderProgram, IDisposable
    {
        void Activate();

        /// <summary>
        /// Sets the camera used by this object's vertex shader program.
        /// </summary>
        /// <param name="activeCamera">The camera that is currently active.</param>
        void SetCamera(ICamera activeCamera);

        /// <summary>
        /// Sets the texture projected onto this object.
        /// </summary>
        /// <param name="texture">The texture projected onto this object.</param>
        void SetTexture(GlTexture2D texture);
    }
}
