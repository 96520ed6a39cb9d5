/*
 * Converts one Assimp material into a GLMaterial. Execute first builds colors, opacity and
 * shininess through a MaterialBuilder, then fills the texture slots. Each slot gets a GL texture
 * looked up in the constructor's map by the slot's file path. No textures are loaded here: the map
 * must already hold them, and slots whose path is absent stay unfilled.
 */
using Sybelio.OpenGL;
using System.Collections.Generic;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
    class LoadGlMaterialsFromAssimpMaterialAction
    {
        private readonly global::Assimp.Material mAssimpMaterial;
        /// <summary>
        /// Keyed by the texture file path exactly as each Assimp texture slot reports it, so
        /// lookups in FillTextureSlots succeed only for identical keys under the dictionary's
        /// comparer.
        /// </summary>
        private readonly IReadOnlyDictionary<string, GlTexture2D> mTexturePathGLTextureMap;

        public LoadGlMaterialsFromAssimpMaterialAction(global::Assimp.Material assimpMaterial, IReadOnlyDictionary<string, GlTexture2D> texturePathGLTextureMap)
        {
            mAssimpMaterial = assimpMaterial;
            mTexturePathGLTextureMap = texturePathGLTextureMap;
        }

        public GLMaterial Execute()
        {
            GLMaterial glMaterial = CreateGLMaterialFromAssimpMaterial(mAssimpMaterial);

            FillTextureSlots(glMaterial);

            return glMaterial;
        }

        private GLMaterial CreateGLMaterialFromAssimpMaterial(global::Assimp.Material assimpMaterial)
        {
            // The builder is disposed when this block exits, after Build has produced the
            // material.
            using (MaterialBuilder builder = new MaterialBuilder())
            {
                if (assimpMaterial.HasColorDiffuse)
                {
                    builder.SetColorForTexture(GLMaterialTextureSlotType.Diffuse, assimpMaterial.ColorDiffuse.ToOpenTKColor());
                }
                if (assimpMaterial.HasColorSpecular)
                {
                    builder.SetColorForTexture(GLMaterialTextureSlotType.Specular, assimpMaterial.ColorSpecular.ToOpenTKColor());
                }
                // Ambient is set only when all three of R, G and B are non-zero. For example,
                // (0.2, 0, 0.2) is skipped because G is 0.
                if (assimpMaterial.HasColorAmbient &&
                    assimpMaterial.ColorAmbient.R != 0 &&
                    assimpMaterial.ColorAmbient.G != 0 &&
                    assimpMaterial.ColorAmbient.B != 0)
                {
                    builder.SetColorForTexture(GLMaterialTextureSlotType.Ambient, assimpMaterial.ColorAmbient.ToOpenTKColor());
                }
                if (assimpMaterial.HasColorEmissive)
                {
                    builder.SetColorForTexture(GLMaterialTextureSlotType.Emissive, assimpMaterial.ColorEmissive.ToOpenTKColor());

                }
                if (assimpMaterial.HasOpacity)
                {
                    builder.SetOpacity(assimpMaterial.Opacity);
                }

                // Both values default to 1.0 when the material lacks them, so a shininess is set
                // on every material built here.
                float shininess = 1.0f;
                float strenght = 1.0f;

                if (assimpMaterial.HasShininess)
                {
                    shininess = assimpMaterial.Shininess;
                }

                if (assimpMaterial.HasShininessStrength)
                {
                    strenght = assimpMaterial.ShininessStrength;
                }

                builder.SetShininess(new GLMaterialShininess(shininess, strenght));

                return builder.Build();
            }
        }

        private void FillTextureSlots(GLMaterial glMaterial)
        {
            global::Assimp.TextureSlot[] textureSlots = mAssimpMaterial.GetAllMaterialTextures();

            foreach (global::Assimp.TextureSlot textureSlot in textureSlots)
            {
                GlTexture2D glTexture = null;

                // Slots whose path isn't in the map are skipped without any error.
                if (mTexturePathGLTextureMap.TryGetValue(textureSlot.FilePath, out glTexture))
                {
                    glMaterial.FillTextureSlot(textureSlot.TextureType.ToGlMaterialTextureSlotType(), glTexture, false);
                }
            }
        }
    }
}
