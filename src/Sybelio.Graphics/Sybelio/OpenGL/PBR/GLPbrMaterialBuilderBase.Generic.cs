/*
 * Collects PBR texture maps by slot type, adds defaults for the slots left empty, and creates a
 * material of the concrete type. Each map, whether a ready texture, a bitmap, raw pixels, a file
 * or a stream, is turned into a texture by the shared loader and then passed through the
 * slot-based WithMap. WithMap is the only point that checks the slot against SupportedMaps. Build
 * fills the missing optional slots, calls the subclass's CreateMaterialCore, and records the
 * build. That record decides whether Dispose releases the collected objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL.PBR
{
	/// <summary>
	/// TBuilder should be the concrete subclass itself, because the fluent methods return this as
	/// TBuilder, and that yields null for any other type.
	/// </summary>
	public abstract class GLPbrMaterialBuilderBase<TBuilder, TMaterial> : GLPbrMaterialBuilderBase, IGLPbrMaterialBuilder
		where TBuilder : GLPbrMaterialBuilderBase
		where TMaterial : IGLPbrMaterial
	{
		#region Fields

		/// <summary>
		/// Makes Dispose run its body at most once.
		/// </summary>
		private bool mIsDisposed = false;
		protected bool mOwnsTextures = false;
		/// <summary>
		/// Set only after CreateMaterialCore returns; while it is false, Dispose releases the
		/// builder's objects through DisposeObjects.
		/// </summary>
		protected bool mHasBuiltMaterial = false;

		#endregion

		#region Properties

		public abstract GLPbrMaterialType Type { get; }
		/// <summary>
		/// True when at least one slot from GetRequiredMaps still has no entry, whether its texture
		/// was loaded or passed in.
		/// </summary>
		public bool RequiresMoreMaps { get { return RequiredMaps.Any(m => !HasMapForSlot(m)); } }
		public abstract IEnumerable<GLPbrTextureSlotType> SupportedMaps { get; }
		public IEnumerable<GLPbrTextureSlotType> RequiredMaps { get { return GetRequiredMaps(); } }
		
		protected readonly GLPbrTextureLoader mGLPbrTextureLoader;

		#endregion

		#region Constructor and Disposal

		protected GLPbrMaterialBuilderBase(bool flipImagesVertically)
		{
			// Passes null texture parameters, unlike the other constructor.
			mGLPbrTextureLoader = new GLPbrTextureLoader(flipImagesVertically, null);
		}

		protected GLPbrMaterialBuilderBase (GLTexture2DParameters textureParameters, bool flipImagesVertically)
		{
			mGLPbrTextureLoader = new GLPbrTextureLoader(flipImagesVertically, textureParameters);
		}

		#endregion

		#region Abstract and Public Methods

		protected abstract IEnumerable<GLPbrTextureSlotType> GetRequiredMaps();
		protected abstract TMaterial CreateMaterialCore();

		/// <summary>
		/// Copies the result into an array, so later WithMap calls do not change a list that was
		/// already returned.
		/// </summary>
		public IEnumerable<GLPbrTextureSlotType> GetMissingRequiredMaps()
		{
			return RequiredMaps.Where(m => !HasMapForSlot(m)).ToArray();
		}

		public bool HasMapForSlot(GLPbrTextureSlotType slotType)
		{
			return mLoadedTextures.ContainsKey(slotType);
		}

		public TBuilder WithOwnsTextures(bool value)
		{
			mOwnsTextures = value;
			return this as TBuilder;
		}

		public TBuilder WithNormalMap(GlTexture2D map)
		{
			return WithMap(GLPbrTextureSlotType.Normal, map);
		}

		public TBuilder WithHeightMap(GlTexture2D map)
		{
			return WithMap(GLPbrTextureSlotType.Height, map);
		}

		public TBuilder WithAoMap(GlTexture2D map)
		{
			return WithMap(GLPbrTextureSlotType.AmbientOcclusion, map);
		}

		public TBuilder WithEmissiveMap(GlTexture2D map)
		{
			return WithMap(GLPbrTextureSlotType.Emissive, map);
		}

		public TBuilder WithOpacityMap(GlTexture2D map)
		{
			return WithMap(GLPbrTextureSlotType.Opacity, map);
		}

		/// <summary>
		/// A slot that SupportedMaps does not list is skipped without any error, and the builder
		/// comes back unchanged.
		/// </summary>
		public TBuilder WithMap(GLPbrTextureSlotType slotType, GlTexture2D map)
		{
			if (SupportsMap(slotType)) mLoadedTextures.Add(slotType, new GLPbrMaterialBuilderTextureSlot(slotType, map));
			return this as TBuilder;
		}

		/// <summary>
		/// The loader creates the texture before the slot is checked, so a bitmap for an
		/// unsupported slot is still uploaded.
		/// </summary>
		public TBuilder WithMap(GLPbrTextureSlotType slotType, Bitmap bmp, bool? flipVertically = null)
		{
			var tex = mGLPbrTextureLoader.LoadMap(bmp, flipVertically);
			WithMap(slotType, tex);
			return this as TBuilder;
		}

		public TBuilder WithMapFromPixels(GLPbrTextureSlotType slotType, Size size, PixelFormat format, PixelInternalFormat internalFormat, PixelType pixelType, byte[] pixels)
		{
			WithMap(slotType, mGLPbrTextureLoader.LoadMapFromPixels(size, format, internalFormat, pixelType, pixels));
			return this as TBuilder;
		}

		/// <summary>
		/// The file is opened read-only and shared for reading, and it is closed as soon as the
		/// synchronous stream load returns.
		/// </summary>
		public TBuilder WithMapFromFile(string filePath, GLPbrTextureSlotType slotType, bool? flipVertically)
		{
			using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				return WithMapFromStream(fs, slotType, flipVertically);
			}
		}

		public TBuilder WithMapFromStream(Stream stream, GLPbrTextureSlotType slotType, bool? flipVertically)
		{
			var tex = mGLPbrTextureLoader.LoadMapFromStream(stream, flipVertically);
			WithMap(slotType, tex);
			return this as TBuilder;
		}

		#endregion

		#region Async Methods

		public async Task<TBuilder> WithNormalMapAsync(Bitmap bmp, bool? flipVertically = null)
		{
			var tex = await mGLPbrTextureLoader.LoadMapAsync(bmp, flipVertically);
			return WithNormalMap(tex);
		}

		public async Task<TBuilder> WithAoMapAsync(Bitmap bmp, bool? flipVertically = null)
		{
			var tex = await mGLPbrTextureLoader.LoadMapAsync(bmp, flipVertically);
			return WithAoMap(tex);
		}

		public async Task<TBuilder> WithEmissiveMapAsync(Bitmap bmp, bool? flipVertically = null)
		{
			var tex = await mGLPbrTextureLoader.LoadMapAsync(bmp, flipVertically);
			return WithEmissiveMap(tex);
		}

		public async Task<TBuilder> WithMapAsync(GLPbrTextureSlotType slotType, Bitmap bmp, bool? flipVertically = null)
		{
			var tex = await mGLPbrTextureLoader.LoadMapAsync(bmp, flipVertically);
			WithMap(slotType, tex);
			return this as TBuilder;
		}

		/// <summary>
		/// Passes the default normal colour to LoadOptionalMapFromFileAsync, where
		/// WithMapFromFileAsync passes no colour at all.
		/// </summary>
		public async Task<TBuilder> WithNormalMapFromFileAsync(string filePath, bool? flipVertically = null)
		{
			var tex = await mGLPbrTextureLoader.LoadOptionalMapFromFileAsync(filePath, GLPbrMaterialDefaultTexturesProvider.DefaultNormalMapTextureColor, flipVertically);
			WithNormalMap(tex);
			return this as TBuilder;
		}

		/// <summary>
		/// Works like WithNormalMapFromFileAsync, but passes the default ambient occlusion colour.
		/// </summary>
		public async Task<TBuilder> WithAoMapFromFileAsync(string filePath, bool? flipVertically = null)
		{
			var tex = await mGLPbrTextureLoader.LoadOptionalMapFromFileAsync(filePath, GLPbrMaterialDefaultTexturesProvider.DefaultAoMapTextureColor, flipVertically);
			WithAoMap(tex);
			return this as TBuilder;
		}

		public async Task<TBuilder> WithMapFromFileAsync(string filePath, GLPbrTextureSlotType slotType, bool? flipVertically = null)
		{
			var tex = await mGLPbrTextureLoader.LoadMapFromFileAsync(filePath, flipVertically);
			WithMap(slotType, tex);
			return this as TBuilder;
		}

		public async Task<TBuilder> WithMapFromStreamAsync(Stream stream, GLPbrTextureSlotType slotType, bool? flipVertically = null)
		{
			var tex = await mGLPbrTextureLoader.LoadMapFromStreamAsync(stream, flipVertically);
			WithMap(slotType, tex);
			return this as TBuilder;
		}

		#endregion

		#region IGLMaterialBuilder implementation

		/// <summary>
		/// Each explicit interface member forwards to its public generic counterpart and casts the
		/// result, which is the same builder when TBuilder implements IGLPbrMaterialBuilder.
		/// </summary>
		IGLPbrMaterialBuilder IGLPbrMaterialBuilder.WithOwnsTextures(bool value)
		{
			return WithOwnsTextures(value) as IGLPbrMaterialBuilder;
		}

		IGLPbrMaterialBuilder IGLPbrMaterialBuilder.WithMap(GLPbrTextureSlotType slotType, GlTexture2D map)
		{
			return WithMap(slotType, map) as IGLPbrMaterialBuilder;
		}

		IGLPbrMaterialBuilder IGLPbrMaterialBuilder.WithMap(GLPbrTextureSlotType slotType, Bitmap bmp, bool? flipVertically)
		{
			return WithMap(slotType, bmp, flipVertically) as IGLPbrMaterialBuilder;
		}

		IGLPbrMaterialBuilder IGLPbrMaterialBuilder.WithMapFromPixels(GLPbrTextureSlotType slotType, Size size, PixelFormat format, PixelInternalFormat internalFormat, PixelType pixelType, byte[] pixels)
		{
			return WithMapFromPixels(slotType, size, format, internalFormat, pixelType, pixels) as IGLPbrMaterialBuilder;
		}

		IGLPbrMaterialBuilder IGLPbrMaterialBuilder.WithMapFromFile(string filePath, GLPbrTextureSlotType slotType, bool? flipVertically)
		{
			return WithMapFromFile(filePath, slotType, flipVertically) as IGLPbrMaterialBuilder;
		}

		IGLPbrMaterialBuilder IGLPbrMaterialBuilder.WithMapFromStream(Stream stream, GLPbrTextureSlotType slotType, bool? flipVertically)
		{
			return WithMapFromStream(stream, slotType, flipVertically) as IGLPbrMaterialBuilder;
		}

		async Task<IGLPbrMaterialBuilder> IGLPbrMaterialBuilder.WithMapAsync(GLPbrTextureSlotType slotType, Bitmap bmp, bool? flipVertically)
		{
			return await WithMapAsync(slotType, bmp, flipVertically) as IGLPbrMaterialBuilder;
		}

		async Task<IGLPbrMaterialBuilder> IGLPbrMaterialBuilder.WithMapFromFileAsync(string filePath, GLPbrTextureSlotType slotType, bool? flipVertically)
		{
			return await WithMapFromFileAsync(filePath, slotType, flipVertically) as IGLPbrMaterialBuilder;
		}

		async Task<IGLPbrMaterialBuilder> IGLPbrMaterialBuilder.WithMapFromStreamAsync(Stream stream, GLPbrTextureSlotType slotType, bool? flipVertically)
		{
			return (await WithMapFromStreamAsync(stream, slotType, flipVertically)) as IGLPbrMaterialBuilder;
		}

		IGLPbrMaterial IGLPbrMaterialBuilder.Build()
		{
			return Build();
		}

		/// <summary>
		/// The order matters: defaults are added before CreateMaterialCore, so the subclass sees
		/// every optional slot filled. If CreateMaterialCore throws, mHasBuiltMaterial stays false
		/// and Dispose will still release the textures.
		/// </summary>
		public TMaterial Build()
		{
			SetOptionalMaps();
			var mat = CreateMaterialCore();
			mHasBuiltMaterial = true;
			return mat;
		}

		/// <summary>
		/// A second call returns at once, and OnDispose runs after the flag is set. Once a build
		/// has succeeded, DisposeObjects is skipped.
		/// </summary>
		public void Dispose()
		{
			if (mIsDisposed) return;
			if (!mHasBuiltMaterial) DisposeObjects();
			mIsDisposed = true;
			OnDispose();
		}

		#endregion

		#region Protected Methods

		protected virtual void OnDispose()
		{
			// raise additional dispose actions
		}

		/// <summary>
		/// If the material has no slot of this type, the texture and its additional parameters are
		/// not applied to it.
		/// </summary>
		protected void FillTextureSlot(IGLPbrMaterial material, KeyValuePair<GLPbrTextureSlotType, GLPbrMaterialBuilderTextureSlot> kvp)
		{
			var materialTextureInfo = kvp.Value;

			var mapSlot = material.GetTextureSlot(kvp.Key);
			if (mapSlot != null)
			{
				mapSlot.Fill(materialTextureInfo.Texture);
				mapSlot.AdditionalParameters.TransferParametersFrom(materialTextureInfo.AdditionalParameters);
			}
		}

		protected bool SupportsMap(GLPbrTextureSlotType slotType) { return SupportedMaps.Contains(slotType); }

		#endregion

		#region Private Methods

		/// <summary>
		/// Handles Normal, AmbientOcclusion, Height, Opacity and Emissive in that order, and fills
		/// only the ones still empty. The defaults go through WithMap, so a default texture is
		/// created even for a slot this builder does not support, and that texture is then not
		/// added.
		/// </summary>
		protected virtual void SetOptionalMaps()
		{

			if (!HasMapForSlot(GLPbrTextureSlotType.Normal))
				WithNormalMap(GLPbrMaterialDefaultTexturesProvider.CreateDefaultNormalMapTexture());

			if (!HasMapForSlot(GLPbrTextureSlotType.AmbientOcclusion))
				WithAoMap(GLPbrMaterialDefaultTexturesProvider.CreateDefaultAoMapTexture());

			if (!HasMapForSlot(GLPbrTextureSlotType.Height))
				WithHeightMap(GLPbrMaterialDefaultTexturesProvider.CreateDefaultHeightMapTexture());

			if (!HasMapForSlot(GLPbrTextureSlotType.Opacity))
				WithOpacityMap(GLPbrMaterialDefaultTexturesProvider.CreateDefaultOpacityMapTexture());

			if (!HasMapForSlot(GLPbrTextureSlotType.Emissive))
				WithMap(GLPbrTextureSlotType.Emissive, GLPbrMaterialDefaultTexturesProvider.CreateDefaultEmissiveMapTexutre());
		}

		#endregion
		
	}
}
