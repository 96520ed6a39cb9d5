/*
 * Turns a glTF texture reference into an uploaded OpenGL 2D texture plus the UV settings a PBR
 * material slot needs. A texture info points into the metadata's textures, and each texture's
 * source points into its images. When the texture's sampler is valid, it picks filtering and
 * wrapping, and the image bytes come as a stream from the shared GltfFileReader. The texture and
 * its settings are then handed to a callback; the builder overloads pass a callback that puts the
 * texture in the given slot and applies the settings to that slot's parameter set. The sync and
 * async paths take the same steps, and only fetching the image stream is awaited.
 */
using System;
using System.Threading.Tasks;
using System.IO;

using OpenTK;
using OpenTK.Graphics.OpenGL;

using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;

namespace Connecter.Components.ModelsVisualizer.Gltf.MaterialLoading
{
    internal class GltfPbrMaterialTextureReader
    {
        /// <summary>
        /// Source of both the parsed metadata and the image byte streams; every read in this class
        /// goes through it.
        /// </summary>
        private readonly GltfFileReader mGltfFileReader;

        public GltfPbrMaterialTextureReader(GltfFileReader gltfFileReader)
        {
            mGltfFileReader = gltfFileReader;
        }

        /// <summary>
        /// Builder form of the synchronous read; the slot is filled only when a texture was
        /// actually loaded.
        /// </summary>
        public void TryReadTexture(GltfTextureInfo textureInfo, IGLPbrMaterialBuilder builder, GLPbrTextureSlotType slotType)
        {
            TryReadTexture(textureInfo, (texture, textureSettings) =>
            {
                builder.WithMap(slotType, texture);
                builder.GetTextureSlotParameterSet(slotType).SetTextureSettings(textureSettings);
            });
        }

        /// <summary>
        /// Does nothing, and never calls the callback, when textureInfo is null or the texture has
        /// no image source, so absent optional maps are skipped quietly.
        /// </summary>
        public void TryReadTexture(GltfTextureInfo textureInfo, Action<GlTexture2D, GltfTextureSettings> onTextureLoaded)
        {
            var gltfMetadata = mGltfFileReader.GltfMetadata;

            if (textureInfo != null)
            {
                var texMetadata = gltfMetadata.Textures[textureInfo.Index];

                if (texMetadata.Source != null)
                {
                    // Source is nullable, so it is cast to int to index the image list.
                    var imageMetadata = gltfMetadata.Images[(int)texMetadata.Source];
                    var glTextureParameters = GetTextureSettings(gltfMetadata, texMetadata);
                    var glTexture = LoadTexture(imageMetadata, glTextureParameters);
                    var textureSettings = CreateTextureSettings(textureInfo);
                    onTextureLoaded(glTexture, textureSettings);
                }
            }
        }

        /// <summary>
        /// Wraps the builder in a callback that assigns the texture to the slot and copies the
        /// coordinate set and transform into that slot's parameter set.
        /// </summary>
        public Task TryReadTextureAsync(GltfTextureInfo textureInfo, IGLPbrMaterialBuilder builder, GLPbrTextureSlotType slotType)
        {

            Action<GlTexture2D, GltfTextureSettings> setTextureOnBuilder = (texture, textureSettings) =>
            {
                builder.WithMap(slotType, texture);
                builder.GetTextureSlotParameterSet(slotType).SetTextureSettings(textureSettings);
            };
            return TryReadTextureAsync(textureInfo, setTextureOnBuilder);

        }

        /// <summary>
        /// Follows the same lookup order as the synchronous overload; a null textureInfo or a
        /// missing source completes the task without calling the callback.
        /// </summary>
        public async Task TryReadTextureAsync(GltfTextureInfo textureInfo, Action<GlTexture2D, GltfTextureSettings> onTextureLoaded)
        {
            GltfMetadata gltfMetadata = mGltfFileReader.GltfMetadata;
            if (textureInfo != null)
            {
                var texMetadata = gltfMetadata.Textures[textureInfo.Index];
                if (texMetadata.Source != null)
                {
                    GltfImageMetadata imageMetadata = gltfMetadata.Images[(int)texMetadata.Source];
                    GLTexture2DParameters glTextureParameters = GetTextureSettings(gltfMetadata, texMetadata);
                    GlTexture2D glTexture = await LoadTextureAsync(imageMetadata, glTextureParameters);
                    GltfTextureSettings settings = CreateTextureSettings(textureInfo);
                    onTextureLoaded(glTexture, settings);
                }
            }
        }

        /// <summary>
        /// Starts from the texture info's own coordinate set and an identity transform. A
        /// KHR_texture_transform extension replaces the transform and, when it names one, the set.
        /// Example: TexCoord 0 with an extension TexCoord of 1 yields set 1, while an extension
        /// without TexCoord keeps 0.
        /// </summary>
        private GltfTextureSettings CreateTextureSettings(GltfTextureInfo textureInfo)
        {
            int texCoordSet = textureInfo.TexCoord;
            Matrix4 texCoordTransform = Matrix4.Identity;
            GltfKhrTextureTransformExtension khrTextureExtension = textureInfo.GetKhrTextureTransformExtension();
            if (khrTextureExtension != null)
            {
                texCoordTransform = CreateTexCoordsTransform(khrTextureExtension);
                if (khrTextureExtension.TexCoord != null)
                {
                    texCoordSet = (int)khrTextureExtension.TexCoord;
                }
            }
            return new GltfTextureSettings(texCoordSet, texCoordTransform);
        }

        /// <summary>
        /// With OpenTK's row-vector convention (uv * M), this product scales first, then rotates,
        /// then offsets, as KHR_texture_transform asks, so the scale is put in front of the
        /// rotation. Example: scale (2, 2) and offset (0.5, 0) map uv (0.25, 0.5) to (0.5, 1) and
        /// then to (1, 1).
        /// </summary>
        private Matrix4 CreateTexCoordsTransform(GltfKhrTextureTransformExtension khrTextureExtension)
        {
            Matrix4 uvTransform = Matrix4.Identity;
            if (khrTextureExtension.Rotation != null)
            {
                var rotation = (float)khrTextureExtension.Rotation;
                // The extension and CreateRotationZ both use radians, so no unit conversion is
                // needed; only the sign of the angle is flipped.
                uvTransform *= Matrix4.CreateRotationZ(-rotation);
            }
            if (khrTextureExtension.Scale != null)
            {
                var scale = khrTextureExtension.Scale;
                // Index 0 of the vector maps to u and index 1 to v. The z factor of 1 here and the
                // z offset of 0 below leave the third coordinate untouched.
                uvTransform = Matrix4.CreateScale(scale[0], scale[1], 1f) * uvTransform;

            }
            if (khrTextureExtension.Offset != null)
            {
                var offset = khrTextureExtension.Offset;
                uvTransform *= Matrix4.CreateTranslation(offset[0], offset[1], 0f);
            }
            return uvTransform;
        }

        /// <summary>
        /// Begins from repeat wrapping, linear filtering and no mipmaps. These defaults hold when
        /// the texture has no sampler or its sampler index is not below the sampler count; a valid
        /// sampler then overrides only what it sets.
        /// </summary>
        private GLTexture2DParameters GetTextureSettings(GltfMetadata gltfMetadata, GltfTextureMetadata textureMetadata)
        {
            var glTextureParameters = new GLTexture2DParameters(
                            TextureWrapMode.Repeat,
                            TextureWrapMode.Repeat,
                            TextureMinFilter.Linear,
                            TextureMagFilter.Linear,
                            false
                        );

            if (textureMetadata.Sampler != null && textureMetadata.Sampler < gltfMetadata.Samplers.Length)
            {
                var samplerMetadata = gltfMetadata.Samplers[(int)textureMetadata.Sampler];
                // Filters are optional in a sampler, so each is applied only when present and
                // otherwise keeps the linear default.
                if (samplerMetadata.MagFilter != null)
                {
                    SetMagFilter(glTextureParameters, (GltfSamplerMetadata.MagFilterEnum)samplerMetadata.MagFilter);
                }
                if (samplerMetadata.MinFilter != null)
                {
                    SetMinFilter(glTextureParameters, (GltfSamplerMetadata.MinFilterEnum)samplerMetadata.MinFilter);
                }
                // Wrap modes are passed in every case; a value that matches no case in SetWrapS or
                // SetWrapT keeps the repeat default.
                SetWrapS(glTextureParameters, samplerMetadata.WrapS);
                SetWrapT(glTextureParameters, samplerMetadata.WrapT);
            }

            return glTextureParameters;
        }

        private GlTexture2D LoadTexture(GltfImageMetadata imageMetadata, GLTexture2DParameters glTextureParams)
        {
            GlTexture2D glTexture = null;
            // The stream is disposed right after the factory returns, so the factory has to
            // consume it within this block.
            using (Stream textureDataStream = mGltfFileReader.GetImageDataStream(imageMetadata))
            {
                glTexture = GLTexture2DFactory.FromStream(
                    textureDataStream,
                    glTextureParams,
                    GLTextureUploadOptions.None
                );

            }
            return glTexture;
        }

        private async Task<GlTexture2D> LoadTextureAsync(GltfImageMetadata imageMetadata, GLTexture2DParameters glTextureParams) {

            GlTexture2D glTexture = null; 
            // Only obtaining the stream is awaited. The upload that follows runs synchronously
            // wherever the continuation resumes, which is the captured synchronization context if
            // there is one, since ConfigureAwait is not used.
            using (Stream textureDataStream = await mGltfFileReader.GetImageDataStreamAsync(imageMetadata))
            {
               glTexture = GLTexture2DFactory.FromStream(
                    textureDataStream,
                    glTextureParams,
                    GLTextureUploadOptions.None
                );
            }

            return glTexture;

        }
         
        /// <summary>
        /// Values other than NEAREST and LINEAR are ignored, which keeps the current magnification
        /// filter.
        /// </summary>
        private void SetMagFilter(GLTexture2DParameters parameters, GltfSamplerMetadata.MagFilterEnum value)
        {
            switch (value)
            {
                case GltfSamplerMetadata.MagFilterEnum.NEAREST:
                    parameters.MagFilter = TextureMagFilter.Nearest;
                    break;
                case GltfSamplerMetadata.MagFilterEnum.LINEAR:
                    parameters.MagFilter = TextureMagFilter.Linear;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Each mipmap-based minification filter also turns on GenerateMipmaps, because those
        /// filters sample mip levels. The plain NEAREST and LINEAR cases leave the flag as it was.
        /// </summary>
        private void SetMinFilter(GLTexture2DParameters parameters, GltfSamplerMetadata.MinFilterEnum value)
        {
            switch (value)
            {
                case GltfSamplerMetadata.MinFilterEnum.NEAREST:
                    parameters.MinFilter = TextureMinFilter.Nearest;
                    break;
                case GltfSamplerMetadata.MinFilterEnum.LINEAR:
                    parameters.MinFilter = TextureMinFilter.Linear;
                    break;
                case GltfSamplerMetadata.MinFilterEnum.NEAREST_MIPMAP_NEAREST:
                    parameters.GenerateMipmaps = true;
                    parameters.MinFilter = TextureMinFilter.NearestMipmapNearest;
                    break;
                case GltfSamplerMetadata.MinFilterEnum.LINEAR_MIPMAP_NEAREST:
                    parameters.GenerateMipmaps = true;
                    parameters.MinFilter = TextureMinFilter.LinearMipmapNearest;
                    break;
                case GltfSamplerMetadata.MinFilterEnum.NEAREST_MIPMAP_LINEAR:
                    parameters.GenerateMipmaps = true;
                    parameters.MinFilter = TextureMinFilter.NearestMipmapLinear;
                    break;
                case GltfSamplerMetadata.MinFilterEnum.LINEAR_MIPMAP_LINEAR:
                    parameters.GenerateMipmaps = true;
                    parameters.MinFilter = TextureMinFilter.LinearMipmapLinear;
                    break;
            }
        }
        /// <summary>
        /// Maps the glTF wrap value onto the matching OpenGL wrap mode one to one; SetWrapT below
        /// does the same for the second axis.
        /// </summary>
        private void SetWrapS(GLTexture2DParameters parameters, GltfSamplerMetadata.WrapSEnum wrapS)
        {
            switch (wrapS)
            {
                case GltfSamplerMetadata.WrapSEnum.REPEAT:
                    parameters.WrapS = TextureWrapMode.Repeat;
                    break;
                case GltfSamplerMetadata.WrapSEnum.CLAMP_TO_EDGE:
                    parameters.WrapS = TextureWrapMode.ClampToEdge;
                    break;
                case GltfSamplerMetadata.WrapSEnum.MIRRORED_REPEAT:
                    parameters.WrapS = TextureWrapMode.MirroredRepeat;
                    break;
            }
        }
        private void SetWrapT(GLTexture2DParameters parameters, GltfSamplerMetadata.WrapTEnum wrapT)
        {
            switch (wrapT)
            {
                case GltfSamplerMetadata.WrapTEnum.REPEAT:
                    parameters.WrapT = TextureWrapMode.Repeat;
                    break;
                case GltfSamplerMetadata.WrapTEnum.CLAMP_TO_EDGE:
                    parameters.WrapT = TextureWrapMode.ClampToEdge;
                    break;
                case GltfSamplerMetadata.WrapTEnum.MIRRORED_REPEAT:
                    parameters.WrapT = TextureWrapMode.MirroredRepeat;
                    break;
            }
        }

    }

}
