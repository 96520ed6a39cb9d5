/*
 * Gathers textures for a metallic-roughness material through chained calls and then turns them
 * into a GLPbrMetallicRoughnessMaterial. The synchronous With methods store an existing texture
 * for one slot through WithMap. The async variants first load a bitmap or file through the shared
 * texture loader and then store the result the same way. Before the material is made,
 * SetOptionalMaps fills missing metallic and roughness slots with default textures.
 * CreateMaterialCore then copies every loaded texture into a new material that gets the builder's
 * extra parameters and ownership flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;

namespace Sybelio.OpenGL.PBR {
    public class GLPbrMetallicRoughnessMaterialBuilder : GLPbrMaterialBuilderBase<GLPbrMetallicRoughnessMaterialBuilder, GLPbrMetallicRoughnessMaterial> {
        public override GLPbrMaterialType Type {
            get { return GLPbrMaterialType.MetallicRoughness; }
        }

        public override IEnumerable<GLPbrTextureSlotType> SupportedMaps => GLPbrMetallicRoughnessMaterial.SupportedSlots;

        public GLPbrMetallicRoughnessMaterialBuilder(bool flipImagesVertically) : base(flipImagesVertically) {
        }

        public GLPbrMetallicRoughnessMaterialBuilder(GLTexture2DParameters textureParameters, bool flipImagesVertically) : base(textureParameters, flipImagesVertically) {
        }

        public GLPbrMetallicRoughnessMaterialBuilder WithBaseColorMap(GlTexture2D map) {
            return WithMap(GLPbrTextureSlotType.BaseColor, map);
        }
		
        public GLPbrMetallicRoughnessMaterialBuilder WithMetallicMap(GlTexture2D map) {
            return WithMap(GLPbrTextureSlotType.Metallic, map);
        }
		
        public GLPbrMetallicRoughnessMaterialBuilder WithRoughnessMap(GlTexture2D map) {
            return WithMap(GLPbrTextureSlotType.Roughness, map);
        }
		
        public GLPbrMetallicRoughnessMaterialBuilder WithMetallicRoughnessMap(GlTexture2D map) {
            return WithMap(GLPbrTextureSlotType.MetallicRoughness, map);
        }

        /// <summary>
        /// Unlike the metallic and roughness variants, this flip flag defaults to null and reaches
        /// the loader as null rather than being forced to true.
        /// </summary>
        public async Task<GLPbrMetallicRoughnessMaterialBuilder> WithBaseColorMapAsync(Bitmap bmp, bool? flipVertically = null) {
            var map = await mGLPbrTextureLoader.LoadMapAsync(bmp, flipVertically);
            return WithBaseColorMap(map);
        }
		
        /// <summary>
        /// Loads through the required-map path with no default color to fall back on, unlike the
        /// metallic and roughness file loaders below.
        /// </summary>
        public async Task<GLPbrMetallicRoughnessMaterialBuilder> WithBaseColorMapFromFileAsync(string filePath, bool? flipVertically = null) {
            var map = await mGLPbrTextureLoader.LoadMapFromFileAsync(filePath, flipVertically);
            WithBaseColorMap(map);
            return this;
        }
		
        public async Task<GLPbrMetallicRoughnessMaterialBuilder> WithMetallicMapAsync(Bitmap bmp, bool flipVertically = true) {
            var map = await mGLPbrTextureLoader.LoadMapAsync(bmp, flipVertically);
            return WithMetallicMap(map);
        }
		
        public async Task<GLPbrMetallicRoughnessMaterialBuilder> WithRoughnessMapAsync(Bitmap bmp, bool flipVertically = true) {
            var map = await mGLPbrTextureLoader.LoadMapAsync(bmp, flipVertically);
            return WithRoughnessMap(map);
        }
		
        public async Task<GLPbrMetallicRoughnessMaterialBuilder> WithMetallicMapFromFileAsync(string filePath, bool flipVertically = true) {
            // Goes through the optional-map loader and gives it the default metallic color as its
            // fallback.
            var map = await mGLPbrTextureLoader.LoadOptionalMapFromFileAsync(filePath, GLPbrMaterialDefaultTexturesProvider.DefaultMetallicMapTextureColor, flipVertically);
            WithMetallicMap(map);
            return this;
        }
		
        public async Task<GLPbrMetallicRoughnessMaterialBuilder> WithMetallicRoughnessMapFromFileAsync(string filePath, bool flipVertically = true) {
            var map = await mGLPbrTextureLoader.LoadOptionalMapFromFileAsync(filePath, GLPbrMaterialDefaultTexturesProvider.DefaultMetallicMapTextureColor, flipVertically);
            WithMetallicRoughnessMap(map);
            return this;
        }
		
        public async Task<GLPbrMetallicRoughnessMaterialBuilder> WithRoughnessMapFromFileAsync(string filePath, bool flipVertically = true) {
            var map = await mGLPbrTextureLoader.LoadOptionalMapFromFileAsync(filePath, GLPbrMaterialDefaultTexturesProvider.DefaultRoughnessMapTextureColor, flipVertically);
            WithRoughnessMap(map);
            return this;
        }

        /// <summary>
        /// Defaults apply only when no packed MetallicRoughness map is set. With a packed map, the
        /// separate slots stay empty. Without one, each missing separate slot, metallic or
        /// roughness, gets its own default texture, and any slot that is already set is kept.
        /// </summary>
        protected override void SetOptionalMaps() {
            base.SetOptionalMaps();
            if(!HasMapForSlot(GLPbrTextureSlotType.MetallicRoughness)) {
                if(!HasMapForSlot(GLPbrTextureSlotType.Roughness)) {
                    WithMap(GLPbrTextureSlotType.Roughness, GLPbrMaterialDefaultTexturesProvider.CreateDefaultRoughnessMapTexture());
                }
                if(!HasMapForSlot(GLPbrTextureSlotType.Metallic)) {
                    WithMap(GLPbrTextureSlotType.Metallic, GLPbrMaterialDefaultTexturesProvider.CreateDefaultMetallicMapTexture());
                }
            }
        }

        protected override GLPbrMetallicRoughnessMaterial CreateMaterialCore() {
            var mat = new GLPbrMetallicRoughnessMaterial(AdditionalMaterialParameters, mOwnsTextures);
            // Every stored texture, whether supplied or a default, is copied into the matching
            // slot of the new material.
            foreach (var tex in mLoadedTextures) {
                FillTextureSlot(mat, tex);
            }

            return mat;
        }

        /// <summary>
        /// Only the base color map is listed as required; every other slot is optional.
        /// </summary>
        protected override IEnumerable<GLPbrTextureSlotType> GetRequiredMaps() {
            return new[] {GLPbrTextureSlotType.BaseColor};
        }
    }
}
