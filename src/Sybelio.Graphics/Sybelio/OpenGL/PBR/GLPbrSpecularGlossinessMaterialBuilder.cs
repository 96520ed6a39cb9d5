/*
 * Builds a specular-glossiness PBR material. Maps are collected per slot, either as ready textures
 * through typed shortcuts or loaded from bitmaps and files through the inherited texture loader,
 * and each load is awaited before it is stored. SetOptionalMaps fills still-empty Glossiness and
 * Specular slots with solid 256 by 256 textures. CreateMaterialCore then hands every collected
 * texture, along with the additional parameters and the ownership flag, to a new material.
 */
using OpenTK.Graphics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;

namespace Sybelio.OpenGL.PBR
{
    public class GLPbrSpecularGlossinessMaterialBuilder: GLPbrMaterialBuilderBase<GLPbrSpecularGlossinessMaterialBuilder, GLPbrSpecularGlossinessMaterial>
    {
        /// <summary>
        /// Glossiness defaults to black, and specular to equal red, green and blue of 55 with zero
        /// alpha. Both colour the placeholder textures made in SetOptionalMaps.
        /// </summary>
        public static readonly Color4 DefaultGlossinessMapTextureColor = Color4.Black;
        public static readonly Color4 DefaultSpecularMapTextureColor = new Color4(55,55,55, 0);

        public override IEnumerable<GLPbrTextureSlotType> SupportedMaps => GLPbrSpecularGlossinessMaterial.SupportedSlots;

        public override GLPbrMaterialType Type => GLPbrMaterialType.SpecularGlossiness;

        public GLPbrSpecularGlossinessMaterialBuilder(bool flipImagesVertically) : base(flipImagesVertically) { }

        /// <summary>
        /// Each shortcut stores a ready texture in its fixed slot through the inherited WithMap and
        /// returns what WithMap returns, so calls can be chained.
        /// </summary>
        public GLPbrSpecularGlossinessMaterialBuilder WithDiffuseMap(GlTexture2D map) => WithMap(GLPbrTextureSlotType.Diffuse, map);
        public GLPbrSpecularGlossinessMaterialBuilder WithSpecularMap(GlTexture2D map) => WithMap(GLPbrTextureSlotType.Specular, map);
        public GLPbrSpecularGlossinessMaterialBuilder WithGlossinessMap(GlTexture2D map) => WithMap(GLPbrTextureSlotType.Glossiness, map);
        
        /// <summary>
        /// A null flipVertically is passed to the loader unchanged, whereas the specular and
        /// glossiness loaders default to true.
        /// </summary>
        public async Task<GLPbrSpecularGlossinessMaterialBuilder> WithDiffuseMapAsync(Bitmap bmp, bool? flipVertically =null) {
            var diffMap = await mGLPbrTextureLoader.LoadMapAsync(bmp, flipVertically);
            return WithDiffuseMap(diffMap);
        }
        /// <summary>
        /// Returns whatever WithSpecularMap returns, while the file variants below return this
        /// after setting the slot.
        /// </summary>
        public async Task<GLPbrSpecularGlossinessMaterialBuilder> WithSpecularMapAsync(Bitmap bmp, bool flipVertically=true) {
            var specMap = await mGLPbrTextureLoader.LoadMapAsync(bmp, flipVertically);
            return WithSpecularMap(specMap);
        }
        public async Task<GLPbrSpecularGlossinessMaterialBuilder> WithGlossinessMapAsync(Bitmap bmp, bool flipVertically = true) {
            var glossMap = await mGLPbrTextureLoader.LoadMapAsync(bmp, flipVertically);
            return WithGlossinessMap(glossMap);
        }
        public async Task<GLPbrSpecularGlossinessMaterialBuilder> WithDiffuseMapFromFileAsync(string filePath, bool? flipVertically =null) {
            var diffMap = await mGLPbrTextureLoader.LoadMapFromFileAsync(filePath, flipVertically);
            WithDiffuseMap(diffMap);
            return this;
        }
        /// <summary>
        /// Uses the plain file loader, so no default colour is given for the specular map. Only the
        /// glossiness file loader below supplies one.
        /// </summary>
        public async Task<GLPbrSpecularGlossinessMaterialBuilder> WithSpecularMapFromFileAsync(string filePath, bool flipVertically=true) {
            var specMap = await mGLPbrTextureLoader.LoadMapFromFileAsync(filePath, flipVertically);
            WithSpecularMap(specMap);
            return this;
        }
        /// <summary>
        /// Passes black as the default colour to the optional-map loader.
        /// </summary>
        public async Task<GLPbrSpecularGlossinessMaterialBuilder> WithGlossinessMapFromFileAsync(string filePath, bool flipVertically = true) {
            var glossMap = await mGLPbrTextureLoader.LoadOptionalMapFromFileAsync(filePath, DefaultGlossinessMapTextureColor, flipVertically);
            WithGlossinessMap(glossMap);
            return this;
        }

        /// <summary>
        /// The base step runs first, and each check then skips a slot that already holds a map. As
        /// a result, only empty Glossiness and Specular slots receive a generated texture, and a
        /// map set earlier by the caller is kept.
        /// </summary>
        protected override void SetOptionalMaps() {
            base.SetOptionalMaps();
            if (!HasMapForSlot(GLPbrTextureSlotType.Glossiness))//first check it's not loaded
                WithMap(GLPbrTextureSlotType.Glossiness, GLTexture2DFactory.CreateTextureWithColor(256, 256, DefaultGlossinessMapTextureColor));
            if (!HasMapForSlot(GLPbrTextureSlotType.Specular))//first check it's not loaded
                WithMap(GLPbrTextureSlotType.Specular, GLTexture2DFactory.CreateTextureWithColor(256, 256, DefaultSpecularMapTextureColor));
        }

        /// <summary>
        /// Copies each collected slot and texture pair into the material through the inherited
        /// FillTextureSlot helper. The material is built with AdditionalMaterialParameters and
        /// mOwnsTextures before any slot is filled.
        /// </summary>
        protected override GLPbrSpecularGlossinessMaterial CreateMaterialCore() {
            var mat = new GLPbrSpecularGlossinessMaterial(AdditionalMaterialParameters, mOwnsTextures);
            foreach (var kvp in mLoadedTextures)
                FillTextureSlot(mat, kvp);
            return mat;
        }
        /// <summary>
        /// Only the diffuse map is required; the other slots are optional.
        /// </summary>
        protected override IEnumerable<GLPbrTextureSlotType> GetRequiredMaps() {
            // Because this is the only slot yielded, a builder holding just a diffuse map has no
            // missing required maps.
            yield return GLPbrTextureSlotType.Diffuse;
        }
    }
}
