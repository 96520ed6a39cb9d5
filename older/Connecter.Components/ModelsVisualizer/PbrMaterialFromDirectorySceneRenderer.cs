/*
 * Loads its PBR material from a directory through the given file system. The base class's
 * SBSOutputSize and the cancellation token are passed on to the loader.
 */
using Connecter.IO;
using sybelio.IO;
using Sybelio.FileFormats.Images;
using Sybelio.FileFormats.Substance;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using System.Threading.Tasks;

namespace Connecter.Model.ModelsVisualizer
{
    class PbrMaterialFromDirectorySceneRenderer : PBRSceneRendererBase
    {
        readonly IFileSystem mFileSystem;
        readonly DirectoryPath mDirectoryPath;

        /// <summary>
        /// Rendering quality defaults to High and goes straight to the base constructor.
        /// </summary>
        public PbrMaterialFromDirectorySceneRenderer(IFileSystem fileSystem, DirectoryPath directoryPath, PbrRenderingQuality renderingQuality = PbrRenderingQuality.High)
            : base(renderingQuality)
        {
            mFileSystem = fileSystem;
            mDirectoryPath = directoryPath;
        }

        /// <summary>
        /// A new loader is made on each call; this class keeps no loaded state of its own.
        /// </summary>
        override protected Task<PbrMaterialLoadResult> LoadMaterialAsync(System.Threading.CancellationToken cancellation)
        {
            var loader = new PbrMaterialFromDirectoryLoader(mFileSystem);
            return loader.LoadAsync(mDirectoryPath, mSceneSettings.SBSOutputSize, cancellation);
        }
    }
}
