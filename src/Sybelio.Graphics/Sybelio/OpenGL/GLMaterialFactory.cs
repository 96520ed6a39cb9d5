/*
 * Builds GLMaterial instances from four textures or from four colors. Create sets the shininess,
 * then fills the diffuse, specular, emissive and ambient slots in that order. If any fill throws,
 * it disposes the partly built material and rethrows. CreateWithColors turns each color into a
 * 128×128 texture and passes ownsTextures as true, so the material takes ownership of those
 * textures.
 */
using OpenTK.Graphics;
using System;
using System.Drawing;

namespace Sybelio.OpenGL
{
    public static class GLMaterialFactory
    {
        public static GLMaterial Create(GlTexture2D diffuse, GlTexture2D specular, GlTexture2D emissive, GlTexture2D ambient, float shininess, bool ownsTextures)
        {
            var material = new GLMaterial
            {
                Shininess = new GLMaterialShininess(shininess)
            };

            try
            {
                material.FillTextureSlot(GLMaterialTextureSlotType.Diffuse, diffuse, ownsTextures);
                material.FillTextureSlot(GLMaterialTextureSlotType.Specular, specular, ownsTextures);
                material.FillTextureSlot(GLMaterialTextureSlotType.Emissive, emissive, ownsTextures);
                material.FillTextureSlot(GLMaterialTextureSlotType.Ambient, ambient, ownsTextures);
            }
            catch(Exception)
            {
                // Disposing here releases any slots filled before the failure, and the bare throw
                // keeps the original stack trace.
                material.Dispose();
                throw;
            }

            return material;
        }

        public static GLMaterial CreateWithColors(Color4 diffuse, Color4 specular, Color4 emissive, Color4 ambient, float shininess)
        {
            // All four color textures share this size; a single-color texture looks the same at
            // any resolution.
            var size = new Size(128, 128);
            return Create(
                GLTexture2DFactory.CreateTextureWithColor(size, diffuse),
                GLTexture2DFactory.CreateTextureWithColor(size, specular),
                GLTexture2DFactory.CreateTextureWithColor(size, emissive),
                GLTexture2DFactory.CreateTextureWithColor(size, ambient),
                shininess,
                true);
        }
    }
}
