/*
 * Builds a metallic-roughness PBR material by collecting textures into slots keyed by slot type
 * and then handing them to a new material. Maps arrive either as ready textures or through the
 * inherited texture loader from bitmaps or files, and each load is awaited before its slot is set.
 * SetOptionalMaps fills any still-empty Roughness and Metallic slots with plain 256 by 256
 * textures. CreateMaterialCore then copies every collected texture into the material, together
 * with the builder's texture ownership flag.
 */
using OpenTK.Graphics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;

namespace Sybelio.OpenGL.PBR
{
    public class GLPbrMetallicRoughnessMaterialBuilder: GLPbrMaterialBuilderBase<GLPbrMetallicRoughnessMaterialBuilder, GLPbrMetallicRoughnessMaterial>
    {
        /// <summary>
        /// Both defaults are black. They colour the placeholder textures made for empty Metallic
        /// and Roughness slots, and they are passed to the optional-file loader.
        /// </summary>
        public static readonly Color4 DefaultRoughnessMapTextureColor = Color4.Black;
        public static readonly Color4 DefaultMetallicMapTextureColor = Color4.Black;

        public override GLPbrMaterialType Type => GLPbrMaterialType.MetallicRoughness;
        public override IEnumerable<GLPbrTextureSlotType> SupportedMaps => GLPbrMetallicRoughnessMaterial.SupportedSlots;

        public GLPbrMetallicRoughnessMaterialBuilder(bool flipImagesVertically): base(flipImagesVertically) { }

        /// <summary>
        /// Each shortcut stores a ready texture in its fixed slot through the inherited WithMap and
        /// returns what WithMap returns, so calls can be chained.
        /// </summary>
        public GLPbrMetallicRoughnessMaterialBuilder WithBaseColorMap(GlTexture2D map) => WithMap(GLPbrTextureSlotType.BaseColor, map);
        public GLPbrMetallicRoughnessMaterialBuilder WithMetallicMap(GlTexture2D map) => WithMap(GLPbrTextureSlotType.Metallic, map);
        public GLPbrMetallicRoughnessMaterialBuilder WithRoughnessMap(GlTexture2D map) => WithMap(GLPbrTextureSlotType.Roughness, map);

        /// <summary>
        /// A null flipVertically is passed to the loader unchanged, whereas the metallic and
        /// roughness loaders below default to true.
        /// </summary>
        public async Task<GLPbrMetallicRoughnessMaterialBuilder> WithBaseColorMapAsync(Bitmap bmp, bool? flipVertically = null) {
            var colMap = await mGLPbrTextureLoader.LoadMapAsync(bmp, flipVertically);
            return WithBaseColorMap(colMap);
        }
        /// <summary>
        /// The file variants ignore WithMap's result and return this once the slot is set.
        /// </summary>
        public async Task<GLPbrMetallicRoughnessMaterialBuilder> WithBaseColorMapFromFileAsync(string filePath, bool? flipVertically = null) {
            var colMap = await mGLPbrTextureLoader.LoadMapFromFileAsync(filePath, flipVertically);
            WithBaseColorMap(colMap);
            return this;
        }
        public async Task<GLPbrMetallicRoughnessMaterialBuilder> WithMetallicMapAsync(Bitmap bmp, bool flipVertically=true) {
            var metRough = await mGLPbrTextureLoader.LoadMapAsync(bmp, flipVertically);
            return WithMetallicMap(metRough);
        }
        public async Task<GLPbrMetallicRoughnessMaterialBuilder> WithRoughnessMapAsync(Bitmap bmp, bool flipVertically=true) {
            var metRough = await mGLPbrTextureLoader.LoadMapAsync(bmp, flipVertically);
            return WithRoughnessMap(metRough);
        }
        public async Task<GLPbrMetallicRoughnessMaterialBuilder> WithMetallicMapFromFileAsync(string filePath, bool flipVertically = true) {
            // Uses the optional-map loader with the black default, while the base colour file
            // loader above uses the plain loader with no default colour.
            var metRough = await mGLPbrTextureLoader.LoadOptionalMapFromFileAsync(filePath, DefaultMetallicMapTextureColor, flipVertically);
            WithMetallicMap(metRough);
            return this;
        }
        public async Task<GLPbrMetallicRoughnessMaterialBuilder> WithRoughnessMapFromFileAsync(string filePath, bool flipVertically = true) {
            var metRough = await mGLPbrTextureLoader.LoadOptionalMapFromFileAsync(filePath, DefaultRoughnessMapTextureColor, flipVertically);
            WithRoughnessMap(metRough);
            return this;
        }

        /// <summary>
        /// The base step runs first, so any map it places in Roughness or Metallic is seen by the
        /// checks below and kept. A generated texture is added only to a slot that is still empty.
        /// </summary>
        protected override void SetOptionalMaps() {
            base.SetOptionalMaps();
            if (!HasMapForSlot(GLPbrTextureSlotType.Roughness))//first check it's not loaded
                WithMap(GLPbrTextureSlotType.Roughness, GLTexture2DFactory.CreateTextureWithColor(256, 256, DefaultRoughnessMapTextureColor));
            if(!HasMapForSlot(GLPbrTextureSlotType.Metallic))
                WithMap(GLPbrTextureSlotType.Metallic, GLTexture2DFactory.CreateTextureWithColor(256, 256, DefaultMetallicMapTextureColor));
        }


        /// <summary>
        /// Each entry in mLoadedTextures is copied into its matching slot, including any
        /// placeholders SetOptionalMaps has added by then. The material also receives the builder's
        /// ownership flag.
        /// </summary>
        protected override GLPbrMetallicRoughnessMaterial CreateMaterialCore() {
            var mat = new GLPbrMetallicRoughnessMaterial(mOwnsTextures);
            foreach (var kvp in mLoadedTextures)
                mat.FillTextureSlot(kvp.Key, kvp.Value);
            return mat;
        }

        /// <summary>
        /// Yields BaseColor as this builder's one extra required slot, on top of what the base
        /// class requires.
        /// </summary>
        protected override IEnumerable<GLPbrTextureSlotType> GetAdditionalRequiredMaps() {
            yield return GLPbrTextureSlotType.BaseColor;
        }
    }

}
