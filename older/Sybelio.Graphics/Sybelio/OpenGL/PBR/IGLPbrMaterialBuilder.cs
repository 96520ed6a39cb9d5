/*
 * A fluent contract for assembling a PBR material. Maps are added per slot from ready textures,
 * bitmaps, raw pixel buffers, files or streams, either synchronously or asynchronously, and Build
 * then produces the material. The supported and required slot lists, RequiresMoreMaps and
 * GetMissingRequiredMaps tell callers what is still needed. WithOwnsTextures sets an ownership
 * flag, and DisposeTextures releases the collected textures.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL.PBR {
    public interface IGLPbrMaterialBuilder {
        bool RequiresMoreMaps { get; }
        GLPbrMaterialType Type { get; }

        IEnumerable<GLPbrTextureSlotType> SupportedMaps { get; }
        IEnumerable<GLPbrTextureSlotType> RequiredMaps { get; }

        IEnumerable<GLPbrTextureSlotType> GetMissingRequiredMaps();

        IGLPbrMaterialBuilder WithOwnsTextures(bool value);
        IGLPbrMaterialBuilder WithMap(GLPbrTextureSlotType slotType, GlTexture2D map);
        IGLPbrMaterialBuilder WithMap(GLPbrTextureSlotType slotType, Bitmap bmp, bool? flipVertically = null);
        /// <summary>
        /// The pixel layout is given as the OpenGL format, internal format and pixel type, which
        /// together describe the raw byte buffer.
        /// </summary>
        IGLPbrMaterialBuilder WithMapFromPixels(GLPbrTextureSlotType slotType, Size size, PixelFormat format, PixelInternalFormat internalFormat, PixelType pixelType, byte[] pixels);

        Task<IGLPbrMaterialBuilder> WithMapAsync(GLPbrTextureSlotType slotType, Bitmap bmp, bool? flipVertically = null);
        Task<IGLPbrMaterialBuilder> WithMapFromFileAsync(string filePath, GLPbrTextureSlotType slotType, bool? flipVertically = null);
        Task<IGLPbrMaterialBuilder> WithMapFromStreamAsync(Stream stream, GLPbrTextureSlotType slotType, bool? flipVertically = null);

        IGLPbrMaterial Build();

        void DisposeTextures();
    }
}
