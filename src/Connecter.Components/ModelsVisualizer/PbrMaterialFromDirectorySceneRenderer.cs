/*
 * Specializes the base scene renderer to load its PBR material from the image files of one
 * directory. It asks the base to retrieve whether IBL is in use, and it sizes the loaded maps by
 * the scene settings' SBS output size. The sync and async loads each create a fresh
 * PbrMaterialFromDirectoryLoader over the given file system and pass the cancellation token
 * through unchanged.
 */
using sybelio.IO;
using Connecter.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Components.ModelsVisualizer
{
    internal class PbrMaterialFromDirectorySceneRenderer : PBRSceneRendererBase
    {
        private readonly IFileSystem mFileSystem;
        private readonly DirectoryPath mDirectoryPath;

        public PbrMaterialFromDirectorySceneRenderer(IModelVisualizerSettingsProvider settingsProvider,
                                                     IFileSystem fileSystem,
                                                     DirectoryPath directoryPath,
                                                     PbrRenderingQuality renderingQuality = PbrRenderingQuality.High)
            : base(settingsProvider, renderingQuality, retreieveIsUsingIBL: true)
        {
            mFileSystem = fileSystem;
            mDirectoryPath = directoryPath;
        }
        
        protected override PbrMaterialLoadResult LoadMaterial(CancellationToken cancellation)
        {
            var loader = new PbrMaterialFromDirectoryLoader(mFileSystem);
            return loader.Load(mDirectoryPath, mSceneSettings.SBSOutputSize, cancellation);
        }

        /// <summary>
        /// The loader's task is returned directly, so any loading errors surface when the caller
        /// awaits it.
        /// </summary>
        protected override Task<PbrMaterialLoadResult> LoadMaterialAsync(CancellationToken cancellation)
        {
            var loader = new PbrMaterialFromDirectoryLoader(mFileSystem);
            return loader.LoadAsync(mDirectoryPath, mSceneSettings.SBSOutputSize, cancellation);
        }
    }
}
