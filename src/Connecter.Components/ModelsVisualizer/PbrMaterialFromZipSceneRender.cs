/*
 * Scene renderer whose material comes from a zip archive. The base class decides whether
 * LoadMaterial or LoadMaterialAsync runs; each call creates a fresh zip loader over the stored
 * file system and path and passes it the output size taken from mSceneSettings.
 */
using Connecter.IO;
using sybelio.IO;
using Sybelio.OpenGL.PBR;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Components.ModelsVisualizer
{
	/// <summary>
	/// Renders a PBR material loaded from a zip archive.
	/// </summary>
	class PbrMaterialFromZipSceneRender : PBRSceneRendererBase
	{
		private readonly IFileSystem mFileSystem;
		private readonly FilePath mFilePath;
		public PbrMaterialFromZipSceneRender(IModelVisualizerSettingsProvider settingsProvider, IFileSystem fileSystem, FilePath filePath, PbrRenderingQuality renderingQuality = PbrRenderingQuality.High) :
			base(settingsProvider, renderingQuality, true)
		{
			mFileSystem = fileSystem;
			mFilePath = filePath;
		}

		protected override PbrMaterialLoadResult LoadMaterial(CancellationToken cancellation)
		{
			var loader = new PbrMaterialFromZipLoader(mFileSystem);
			// The output size is read at call time, so a settings change made before a load
			// applies to that load.
			return loader.Load(mFilePath, mSceneSettings.SBSOutputSize, cancellation);
		}

		protected override Task<PbrMaterialLoadResult> LoadMaterialAsync(CancellationToken cancellation)
		{
			var loader = new PbrMaterialFromZipLoader(mFileSystem);
			return loader.LoadAsync(mFilePath, mSceneSettings.SBSOutputSize, cancellation);
		}
	}
}
