/*
 * Builds a GLMaterial step by step with chained setters and fills any texture slot left empty
 * before handing the result over. Colors are turned into small solid-color textures, and the
 * diffuse color is remembered as the default for empty slots. Build passes the material to the
 * caller and clears the builder's reference. Dispose frees only a material that was never built.
 */
using Sybelio.OpenGL;
using OpenTK.Graphics;
using System;
using System.Drawing;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
    internal class MaterialBuilder : IDisposable
    {
        public MaterialBuilder()
        {
            _Material = new GLMaterial();
        }

        public MaterialBuilder SetShininess(GLMaterialShininess shininess)
        {
            _Material.Shininess = shininess;
            return this;
        }

        /// <summary>
        /// Wraps the color in a 16x16 texture. A diffuse color is also kept as the default, which
        /// SetDefaults later uses for an empty normal slot.
        /// </summary>
        public MaterialBuilder SetColorForTexture(GLMaterialTextureSlotType slotType, Color4 color)
        {
            SetTexture(slotType, GLTexture2DFactory.CreateTextureWithColor(_ForTextureSize, color));
            if (slotType == GLMaterialTextureSlotType.Diffuse)
            {
                _DefaultColor = color;
            }
            return this;
        }

        /// <summary>
        /// Goes through GetOrCreateMaterial, so once Build has handed a material out, this starts a
        /// fresh one.
        /// </summary>
        public MaterialBuilder SetTexture(GLMaterialTextureSlotType slotType, GlTexture2D texture)
        {
            GLMaterial material = GetOrCreateMaterial();
            material.FillTextureSlot(slotType, texture, true);
            return this;
        }

        public MaterialBuilder SetOpacity(float opacity)
        {
            AdditionalGLMaterialParamters.SetOpacity(_Material, opacity);
            return this;
        }

        /// <summary>
        /// Once Build clears the builder's reference, the caller owns the returned material and
        /// disposing the builder no longer affects it.
        /// </summary>
        public GLMaterial Build()
        {
            SetDefaults();
            GLMaterial result = _Material;
            _Material = null;
            return result;
        }

        #region Private Methods

        private GLMaterial GetOrCreateMaterial()
        {
            if (null == _Material)
            {
                _Material = new GLMaterial();
            }
            return _Material;
        }

        /// <summary>
        /// Diffuse and normal fall back to the last diffuse color set, or gray if none was set.
        /// Opacity and shininess textures fall back to black. The opacity parameter falls back to
        /// 1.0.
        /// </summary>
        private void SetDefaults()
        {
            if (!_Material.ContainsSlot(GLMaterialTextureSlotType.Diffuse))
            {
                SetColorForTexture(GLMaterialTextureSlotType.Diffuse, _DefaultColor);
            }
            if (!_Material.ContainsSlot(GLMaterialTextureSlotType.Normal))
            {
                SetColorForTexture(GLMaterialTextureSlotType.Normal, _DefaultColor);
            }
            if (!_Material.ContainsSlot(GLMaterialTextureSlotType.Opacity))
            {
                SetColorForTexture(GLMaterialTextureSlotType.Opacity, Color4.Black);
            }
            if (!_Material.ContainsSlot(GLMaterialTextureSlotType.Shininess))
            {
                SetColorForTexture(GLMaterialTextureSlotType.Shininess, Color4.Black);
            }
            if (!AdditionalGLMaterialParamters.HasOpacityParameter(_Material))
            {
                AdditionalGLMaterialParamters.SetOpacity(_Material, 1.0f);
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            if (null != _Material)
            {
                _Material.Dispose();
                _Material = null;
            }
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Fields

        private readonly Size _ForTextureSize = new Size(16, 16);

        private GLMaterial _Material;
        private Color4 _DefaultColor = Color4.Gray;

        #endregion
    }
}
