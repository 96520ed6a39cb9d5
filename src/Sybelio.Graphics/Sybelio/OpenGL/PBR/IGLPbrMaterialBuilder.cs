/*
 * Fluent contract for assembling a PBR material. Each With method registers a map for a slot type
 * and returns the builder for chaining; the map can come from a texture, a bitmap, raw pixels, a
 * file, or a stream, and the async variants return the builder through a Task. RequiresMoreMaps
 * and GetMissingRequiredMaps report which RequiredMaps are still absent before Build produces the
 * material.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;

using Sybelio.Graphics;
using OpenTK.Graphics.OpenGL;


namespace Sybelio.OpenGL.PBR
{
    public interface IGLPbrMaterialBuilder : IDisposable
    {
        bool RequiresMoreMaps { get; }

        GLPbrMaterialType Type { get; }

        IEnumerable<GLPbrTextureSlotType> SupportedMaps { get; }

        IEnumerable<GLPbrTextureSlotType> RequiredMaps { get; }

        IEnumerable<IGLPbrMaterialBuilderTextureSlot> LoadedTexturesSlots { get; }

        ParameterSet AdditionalMaterialParameters { get; }

        IEnumerable<GLPbrTextureSlotType> GetMissingRequiredMaps();

        ParameterSet GetTextureSlotParameterSet(GLPbrTextureSlotType slotType);

        IGLPbrMaterialBuilder WithOwnsTextures(bool value);

        IGLPbrMaterialBuilder WithMap(GLPbrTextureSlotType slotType, GlTexture2D map);

        /// <summary>
        /// A null flipVertically leaves the vertical flip to the implementation's default.
        /// </summary>
        IGLPbrMaterialBuilder WithMap(GLPbrTextureSlotType slotType, Bitmap bmp, bool? flipVertically = null);

        /// <summary>
        /// PixelFormat, PixelInternalFormat, and PixelType describe how the raw bytes are laid out,
        /// and they must match both the pixel array and the size.
        /// </summary>
        IGLPbrMaterialBuilder WithMapFromPixels(GLPbrTextureSlotType slotType, Size size, PixelFormat format, PixelInternalFormat internalFormat, PixelType pixelType, byte[] pixels);

        /// <summary>
        /// In the file and stream overloads the source comes before the slot type, which is the
        /// reverse of WithMap.
        /// </summary>
        IGLPbrMaterialBuilder WithMapFromFile(string filePath, GLPbrTextureSlotType slotType, bool? flipVertically = null);

        IGLPbrMaterialBuilder WithMapFromStream(Stream stream, GLPbrTextureSlotType slotType, bool? flipVertically = null);

        Task<IGLPbrMaterialBuilder> WithMapAsync(GLPbrTextureSlotType slotType, Bitmap bmp, bool? flipVertically = null);

        Task<IGLPbrMaterialBuilder> WithMapFromFileAsync(string filePath, GLPbrTextureSlotType slotType, bool? flipVertically = null);
        
        Task<IGLPbrMaterialBuilder> WithMapFromStreamAsync(Stream stream, GLPbrTextureSlotType slotType, bool? flipVertically = null);

        IGLPbrMaterial Build();
    }
}
