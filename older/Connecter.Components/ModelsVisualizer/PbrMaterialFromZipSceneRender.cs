/*
 * Renderer that gets its material from a zip archive on disk by delegating LoadMaterialAsync from
 * PBRSceneRendererBase to PbrMaterialFromZipLoader.
 */
#region Dependecies

using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using sybelio.IO;

#endregion

namespace Connecter.Model.ModelsVisualizer
{
    class PbrMaterialFromZipSceneRender : PBRSceneRendererBase
    {
        private readonly IFileSystem mFileSystem;
        private readonly FilePath mFilePath;

        #region Constructor

        public PbrMaterialFromZipSceneRender(IFileSystem fileSystem,
            FilePath filePath,
            PbrRenderingQuality renderingQuality = PbrRenderingQuality.High) : base(renderingQuality)
        {
            mFileSystem = fileSystem;
            mFilePath = filePath;
        }

        #endregion

        #region Overrides of PBRSceneRendererBase

        /// <summary>
        /// A fresh loader is built on each call, and the output size is read from the base class's
        /// scene settings at that moment. The loader's task is returned without awaiting, so its
        /// exceptions surface to whoever awaits it.
        /// </summary>
        protected override Task<PbrMaterialLoadResult> LoadMaterialAsync(CancellationToken cancellation)
        {
            var loader = new PbrMaterialFromZipLoader(mFileSystem);
            return loader.LoadAsync(mFilePath, mSceneSettings.SBSOutputSize, cancellation);
        }

        #endregion
    }
}
