using System;
using System.Collections.Generic;
using System.Linq;

using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL.PBR
{
    /// <summary>
    /// Non-generic base that tracks loaded textures per slot so they can be released if building
    /// fails.
    /// </summary>
    public abstract class GLPbrMaterialBuilderBase
    {
        #region Vars
        protected readonly Dictionary<GLPbrTextureSlotType, GlTexture2D> mLoadedTextures = new Dictionary<GLPbrTextureSlotType, GlTexture2D>();

        #endregion
        #region Properties

        #endregion

        #region Methods

        #region TextureManaging
        public IEnumerable<GlTexture2D> Textures
        {
            get { return mLoadedTextures.Values; }
        }

        /// <summary>
        /// Disposes all created textures. This is useful if for some reason the builder failed to create a material.
        /// </summary>
        public void DisposeTextures()
        {
            foreach (var texture in Textures)
            {
                texture.Dispose();
            }
        }
        #endregion

        #endregion

    }
    /// <summary>
    /// Fluent builder; TBuilder must be the concrete builder type, otherwise the "this as TBuilder"
    /// returns give null.
    /// </summary>
    public abstract class GLPbrMaterialBuilderBase<TBuilder, TMaterial> : GLPbrMaterialBuilderBase, IGLPbrMaterialBuilder
        where TBuilder : GLPbrMaterialBuilderBase
        where TMaterial : IGLPbrMaterial
    {
        protected bool mOwnsTextures;
        protected readonly GLPbrTextureLoader mGLPbrTextureLoader;

        /// <summary>
        /// Used as the fallback color for missing AO files.
        /// </summary>
        public static OpenTK.Graphics.Color4 DefaultAoMapTextureColor = System.Drawing.Color.White;
        public static OpenTK.Graphics.Color4 DefaultDepthMapTextureColor = System.Drawing.Color.Gray;
        public abstract GLPbrMaterialType Type { get; }
        public abstract IEnumerable<GLPbrTextureSlotType> SupportedMaps { get; }



        /// <summary>
        /// The flag becomes the default for every load call whose flipVertically argument is null.
        /// </summary>
        public GLPbrMaterialBuilderBase(bool flipImagesVertically)
        {
            mGLPbrTextureLoader = new GLPbrTextureLoader(flipImagesVertically);
        }

        /// <summary>
        /// Retrieves a list of maps that the material requires but hasn't been set so far.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<GLPbrTextureSlotType> GetMissingRequiredMaps()
        {
            // ToArray takes a snapshot, so later maps do not change the returned list.
            return RequiredMaps.Where(m => !HasMapForSlot(m)).ToArray();
        }

        /// <summary>
        /// Determines whether the builder has loaded a map for that slot-type.
        /// </summary>
        /// <param name="slotType"></param>
        /// <returns></returns>
        public bool HasMapForSlot(GLPbrTextureSlotType slotType)
        {
            return mLoadedTextures.ContainsKey(slotType);
        }

        #region IGLPbrMaterialBuilder implementation

        /// <summary>
        /// Sets whether the builder should dispose all textures when they're no longer needed.
        /// This setting should be active if the textures are being created by this builder and won't be
        /// used outside of this builder.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public TBuilder WithOwnsTextures(bool value)
        {
            mOwnsTextures = value;
            return this as TBuilder;
        }

        /// <summary>
        /// Adds a Normal Map to the material.
        /// </summary>
        /// <param name="map"></param>
        /// <returns></returns>
        public TBuilder WithNormalMap(GlTexture2D map)
        {
            return WithMap(GLPbrTextureSlotType.Normal, map);
        }
        /// <summary>
        /// Adds a Depth Map to the material.
        /// </summary>
        /// <param name="map"></param>
        /// <returns></returns>
        public TBuilder WithDepthMap(GlTexture2D map)
        {
            return WithMap(GLPbrTextureSlotType.Depth, map);
        }
        /// <summary>
        /// Adds an AO Map to the material.
        /// </summary>
        /// <param name="map"></param>
        /// <returns></returns>
        public TBuilder WithAoMap(GlTexture2D map)
        {
            return WithMap(GLPbrTextureSlotType.AmbientOcclusion, map);
        }
        /// <summary>
        /// Adds a map to the material.
        /// </summary>
        /// <param name="slotType"></param>
        /// <param name="map"></param>
        /// <returns></returns>
        public TBuilder WithMap(GLPbrTextureSlotType slotType, GlTexture2D map)
        {
            if (SupportsMap(slotType))
            {
                // Adding a slot that already holds a map throws from the dictionary; unsupported
                // slots are dropped and the texture is kept nowhere, so the caller still owns it.
                mLoadedTextures.Add(slotType, map);
            }

            return this as TBuilder;
        }
        /// <summary>
        /// Adds a map to the material based on a .NET Bitmap.
        /// </summary>
        /// <param name="slotType">The type of map to add.</param>
        /// <param name="bmp">The .NET bitmap to use for the map.</param>
        /// <param name="flipVertically">Determines whether the image should be flipped or not.</param>
        /// <returns></returns>
        public TBuilder WithMap(GLPbrTextureSlotType slotType, System.Drawing.Bitmap bmp, bool? flipVertically = null)
        {
            // Height maps are stored inverted as the Depth slot, so a Height slot never appears in
            // the builder itself.
            if (slotType == GLPbrTextureSlotType.Height)
            {
                var tex = mGLPbrTextureLoader.LoadDepthMapFromHeightMap(bmp, flipVertically);
                WithMap(GLPbrTextureSlotType.Depth, tex);
            }
            else
            {
                var tex = mGLPbrTextureLoader.LoadMap(bmp, flipVertically);
                WithMap(slotType, tex);
            }
            
            return this as TBuilder;
        }
        public TBuilder WithMapFromPixels(GLPbrTextureSlotType slotType, System.Drawing.Size size, PixelFormat format, PixelInternalFormat internalFormat, PixelType pixelType, byte[] pixels)
        {
            // Uses the loader's parameters, so pixel-based maps get the same wrap and filter
            // settings as bitmap loads.
            var tex = GLTexture2DFactory.Create(mGLPbrTextureLoader.TextureParameters);
            // The pixel array must match size, format and pixel type; this method does not check
            // it.
            tex.Upload(size, format, internalFormat, pixelType, pixels);
            WithMap(slotType, tex);
            return this as TBuilder;
        }

        #region Async versions
        /// <summary>
        /// Adds a Normal Map to the material asynchronously.
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="flipVertically"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<TBuilder> WithNormalMapAsync(System.Drawing.Bitmap bmp, bool? flipVertically = null)
        {
            var tex = await mGLPbrTextureLoader.LoadMapAsync(bmp, flipVertically);
            return WithNormalMap(tex);
        }
        /// <summary>
        /// Adds a Depth Map to the material asynchronously.
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="flipVertically"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<TBuilder> WithDepthMapAsync(System.Drawing.Bitmap bmp, bool? flipVertically = null)
        {
            var tex = await mGLPbrTextureLoader.LoadMapAsync(bmp, flipVertically);
            return WithDepthMap(tex);
        }
        /// <summary>
        /// Adds a Depth Map based on a Height Map to the material asynchronously.
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="flipVertically"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<TBuilder> WithDepthMapFromHeightMapAsync(System.Drawing.Bitmap bmp, bool? flipVertically = null)
        {
            var tex = await mGLPbrTextureLoader.LoadDepthMapFromHeightMapAsync(bmp, flipVertically);
            return WithDepthMap(tex);
        }
        /// <summary>
        /// Adds an AO Map to the material asynchronously.
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="flipVertically"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<TBuilder> WithAoMapAsync(System.Drawing.Bitmap bmp, bool? flipVertically = null)
        {
            var tex = await mGLPbrTextureLoader.LoadMapAsync(bmp, flipVertically);
            return WithAoMap(tex);
        }
        /// <summary>
        /// Adds a map to the material asynchronously based on a .NET Bitmap.
        /// </summary>
        /// <param name="slotType">The type of map to add.</param>
        /// <param name="bmp">The .NET bitmap to use for the map.</param>
        /// <param name="flipVertically">Determines whether the image should be flipped or not.</param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<TBuilder> WithMapAsync(GLPbrTextureSlotType slotType, System.Drawing.Bitmap bmp, bool? flipVertically = null)
        {
            if (slotType == GLPbrTextureSlotType.Height)
            {
                var tex = await mGLPbrTextureLoader.LoadDepthMapFromHeightMapAsync(bmp, flipVertically);
                WithMap(GLPbrTextureSlotType.Depth, tex);
            }
            else
            {
                var tex = await mGLPbrTextureLoader.LoadMapAsync(bmp, flipVertically);
                WithMap(slotType, tex);
            }
            

            return this as TBuilder;
        }


        /// <summary>
        /// Adds a Normal Map to the material by importing it from a file asynchronously.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="flipVertically"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<TBuilder> WithNormalMapFromFileAsync(string filePath, bool? flipVertically = null)
        {
            // If the file is missing, a plain flat-normal texture is used instead of a
            // failure.
            var tex = await mGLPbrTextureLoader.LoadOptionalMapFromFileAsync(filePath, new OpenTK.Graphics.Color4((byte)128, (byte)128, (byte)255, (byte)0), flipVertically);
            WithNormalMap(tex);

            return this as TBuilder;
        }

        /// <summary>
        /// Adds a Depth Map to the material by importing it from a file asynchronously.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="flipVertically"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<TBuilder> WithDepthMapFromFileAsync(string filePath, bool? flipVertically = null)
        {
            // A missing depth file gives a flat texture in the gray default color.
            var tex = await mGLPbrTextureLoader.LoadOptionalMapFromFileAsync(filePath, DefaultDepthMapTextureColor, flipVertically);
            WithDepthMap(tex);

            return this as TBuilder;
        }
        /// <summary>
        /// Adds a Depth Map by converting a Height Map to the material by importing it from a file asynchronously.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="flipVertically"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<TBuilder> WithDepthMapFromHeightMapFromFileAsync(string filePath, bool? flipVertically = null)
        {
            // A missing height-map file gives a 256x256 gray texture instead of an exception.
            var tex = await mGLPbrTextureLoader.LoadDepthMapFromHeightMapFromFileAsync(filePath, flipVertically);
            WithDepthMap(tex);

            return this as TBuilder;
        }

        /// <summary>
        /// Adds an AO Map to the material by importing it from a file asynchronously.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="flipVertically"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<TBuilder> WithAoMapFromFileAsync(string filePath, bool? flipVertically = null)
        {
            var tex = await mGLPbrTextureLoader.LoadOptionalMapFromFileAsync(filePath, DefaultAoMapTextureColor, flipVertically);
            WithAoMap(tex);

            return this as TBuilder;
        }

        /// <summary>
        /// Adds a map to the material by importing it from a file asynchronously.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="slotType"></param>
        /// <param name="flipVertically"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<TBuilder> WithMapFromFileAsync(string filePath, GLPbrTextureSlotType slotType, bool? flipVertically = null)
        {
            // Unlike the optional loaders, a missing file fails here since the file is opened
            // directly.
            var tex = await mGLPbrTextureLoader.LoadMapFromFileAsync(filePath, flipVertically);
            WithMap(slotType, tex);

            return this as TBuilder;
        }
        /// <summary>
        /// Adds a map to the material by importing it from a stream asynchronously.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="slotType"></param>
        /// <param name="flipVertically"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<TBuilder> WithMapFromStreamAsync(System.IO.Stream stream, GLPbrTextureSlotType slotType, bool? flipVertically = null)
        {
            var tex = await mGLPbrTextureLoader.LoadMapFromStreamAsync(stream, flipVertically);
            WithMap(slotType, tex);

            return this as TBuilder;
        }


        #endregion

        #region ExplicitImplementations
        IGLPbrMaterialBuilder IGLPbrMaterialBuilder.WithOwnsTextures(bool value)
        {
            // The "as" casts are needed because TBuilder is only known to be a
            // GLPbrMaterialBuilderBase, not an IGLPbrMaterialBuilder.
            return WithOwnsTextures(value) as IGLPbrMaterialBuilder;
        }
        IGLPbrMaterialBuilder IGLPbrMaterialBuilder.WithMap(GLPbrTextureSlotType slotType, GlTexture2D map)
        {
            return WithMap(slotType, map) as IGLPbrMaterialBuilder;
        }
        IGLPbrMaterialBuilder IGLPbrMaterialBuilder.WithMap(GLPbrTextureSlotType slotType, System.Drawing.Bitmap bmp, bool? flipVertically)
        {
            return WithMap(slotType, bmp, flipVertically) as IGLPbrMaterialBuilder;
        }
        IGLPbrMaterialBuilder IGLPbrMaterialBuilder.WithMapFromPixels(GLPbrTextureSlotType slotType, System.Drawing.Size size, PixelFormat format, PixelInternalFormat internalFormat, PixelType pixelType, byte[] pixels)
        {
            return WithMapFromPixels(slotType, size, format, internalFormat, pixelType, pixels) as IGLPbrMaterialBuilder;
        }
        async System.Threading.Tasks.Task<IGLPbrMaterialBuilder> IGLPbrMaterialBuilder.WithMapAsync(GLPbrTextureSlotType slotType, System.Drawing.Bitmap bmp, bool? flipVertically)
        {
            return await WithMapAsync(slotType, bmp, flipVertically) as IGLPbrMaterialBuilder;
        }
        async System.Threading.Tasks.Task<IGLPbrMaterialBuilder> IGLPbrMaterialBuilder.WithMapFromFileAsync(string filePath, GLPbrTextureSlotType slotType, bool? flipVertically)
        {
            return await WithMapFromFileAsync(filePath, slotType, flipVertically) as IGLPbrMaterialBuilder;
        }
        async System.Threading.Tasks.Task<IGLPbrMaterialBuilder> IGLPbrMaterialBuilder.WithMapFromStreamAsync(System.IO.Stream stream, GLPbrTextureSlotType slotType, bool? flipVertically)
        {
            return await WithMapFromStreamAsync(stream, slotType, flipVertically) as IGLPbrMaterialBuilder;
        }
        IGLPbrMaterial IGLPbrMaterialBuilder.Build()
        {
            return Build();
        }

        #endregion

        /// <summary>
        /// Creates the material. The builder will not be able to be used anymore.
        /// </summary>
        /// <returns></returns>
        public TMaterial Build()
        {
            // Defaults are registered before the material is created so every common slot holds a
            // texture; calling Build twice would add them again and throw on the duplicate keys.
            SetOptionalMaps();
            return CreateMaterialCore();
        }

        protected bool SupportsMap(GLPbrTextureSlotType slotType)
        {
            return SupportedMaps.Contains(slotType);
        }

        protected virtual void SetOptionalMaps()
        {
            if (!HasMapForSlot(GLPbrTextureSlotType.Normal))
            {
                // Flat normal: 128,128,255 encodes a vector pointing straight out of the surface,
                // so lighting is unchanged by the default.
                WithNormalMap(GLTexture2DFactory.CreateTextureWithColor(256, 256, 128, 128, 255, 0));
            }
            if (!HasMapForSlot(GLPbrTextureSlotType.AmbientOcclusion))
            {
                // White AO means no occlusion, leaving lighting unchanged.
                WithAoMap(GLTexture2DFactory.CreateTextureWithColor(256, 256, DefaultAoMapTextureColor));
            }
            if (!HasMapForSlot(GLPbrTextureSlotType.Depth))
            {
                WithDepthMap(GLTexture2DFactory.CreateTextureWithColor(256, 256, DefaultDepthMapTextureColor));
            }
            if (!HasMapForSlot(GLPbrTextureSlotType.Opacity))
            {
                // White opacity keeps the material fully opaque.
                WithMap(GLPbrTextureSlotType.Opacity, GLTexture2DFactory.CreateWhiteTexture(256, 256));
            }
        }

        /// <summary>
        /// Slots that have no sensible default and must be supplied before Build.
        /// </summary>
        protected abstract IEnumerable<GLPbrTextureSlotType> GetAdditionalRequiredMaps();

        /// <summary>
        /// Determines whether the material needs more textures to be created.
        /// </summary>
        public bool RequiresMoreMaps
        {
            get
            {
                // True while any required slot is still empty; defaults from SetOptionalMaps do
                // not count since they are added only in Build.
                return RequiredMaps.Any(m => !HasMapForSlot(m));
            }
        }

        /// <summary>
        /// Retrieves the list of maps that the material derived from this builder requires and can't afford to be 'default'.
        /// </summary>
        public IEnumerable<GLPbrTextureSlotType> RequiredMaps
        {
            get
            {
                return GetAdditionalRequiredMaps();
            }
        }
        protected abstract TMaterial CreateMaterialCore();
        #endregion
    }
}
