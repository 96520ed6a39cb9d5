using Sybelio.OpenGL;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
    /// <summary>
    /// Maps an Assimp texture type to the GL material slot it fills; a type with no slot of its
    /// own falls through to Unknown.
    /// </summary>
    internal static class TextureTypeExtensions
    {
        public static GLMaterialTextureSlotType ToGlMaterialTextureSlotType(this global::Assimp.TextureType textureType)
        {
            switch (textureType)
            {
                case global::Assimp.TextureType.None:
                    return GLMaterialTextureSlotType.None;
                case global::Assimp.TextureType.Diffuse:
                    return GLMaterialTextureSlotType.Diffuse;
                case global::Assimp.TextureType.Specular:
                    return GLMaterialTextureSlotType.Specular;
                case global::Assimp.TextureType.Ambient:
                    return GLMaterialTextureSlotType.Ambient;
                case global::Assimp.TextureType.Emissive:
                    return GLMaterialTextureSlotType.Emissive;
                case global::Assimp.TextureType.Height:
                    return GLMaterialTextureSlotType.Height;
                case global::Assimp.TextureType.Normals:
                    return GLMaterialTextureSlotType.Normal;
                case global::Assimp.TextureType.Shininess:
                    return GLMaterialTextureSlotType.Shininess;
                case global::Assimp.TextureType.Opacity:
                    return GLMaterialTextureSlotType.Opacity;
                case global::Assimp.TextureType.Displacement:
                    return GLMaterialTextureSlotType.Displacement;
                case global::Assimp.TextureType.Lightmap:
                    return GLMaterialTextureSlotType.Lightmap;
                case global::Assimp.TextureType.Reflection:
                    return GLMaterialTextureSlotType.Reflection;
            }

            return GLMaterialTextureSlotType.Unknown;
        }
    }
}
