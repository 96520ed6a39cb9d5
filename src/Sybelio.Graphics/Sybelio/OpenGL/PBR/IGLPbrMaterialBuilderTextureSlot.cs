using System;

using Sybelio.Graphics;

namespace Sybelio.OpenGL.PBR
{
    public interface IGLPbrMaterialBuilderTextureSlot
    {
        /// <summary>
        /// The texture mapped to this slot
        /// </summary>
        GlTexture2D Texture { get; }

        /// <summary>
        /// The type of texture slot this object represent
        /// </summary>
        GLPbrTextureSlotType Type { get; }

        /// <summary>
        /// A set of additional parameters which should be passed to the shader for this texture slot
        /// </summary>
        ParameterSet AdditionalParameters { get; }
    }
}
