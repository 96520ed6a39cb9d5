/*
 * Builds GL materials for 3MF meshes through the Assimp material builder: either a textured one
 * with the texture in the diffuse slot and a faint specular color, or an untextured light-gray one
 * with a stronger gray specular.
 */
using Sybelio.OpenGL;
using OpenTK.Graphics;

namespace Connecter.Components.ModelsVisualizer._3MF
{
    internal static class MaterialBuilder
    {
        public static GLMaterial BuildMaterial(GlTexture2D texture)
        {
            return new Assimp.MaterialBuilder().
                SetTexture(GLMaterialTextureSlotType.Diffuse, texture).
                SetColorForTexture(GLMaterialTextureSlotType.Specular, new Color4(11,11,11,255)).Build();
        }

        public static GLMaterial BuildDefaultMaterial()
        {
            return new Assimp.MaterialBuilder().
                SetColorForTexture(GLMaterialTextureSlotType.Diffuse, Color4.LightGray).
            SetColorForTexture(GLMaterialTextureSlotType.Specular, new Color4(50, 50, 50, 255)).Build();
        }
    }
}
