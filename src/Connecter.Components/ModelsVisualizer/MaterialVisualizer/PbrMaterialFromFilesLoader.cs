/*
 * Supplies the shared PBR loader with texture candidates from an explicit list of file paths. Each
 * candidate is named by its file name. It opens its texture through a factory only when the base
 * class calls that factory.
 */
using Connecter.Components.ModelsVisualizer.PBR;
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;
using Connecter.Model;

namespace Connecter.Components.ModelsVisualizer.MaterialVisualizer
{
    internal class PbrMaterialFromFilesLoader : PbrMaterialLoaderBase
    {
        private readonly IEnumerable<FilePath> mFilePaths;

        public PbrMaterialFromFilesLoader(IPreviewsGenerator previewsGenerator, IDefaultTextureProvider defaultTextureProvider, PbrMaterialFromFilesLoaderParams prms)
            : base(previewsGenerator, defaultTextureProvider, prms.LoadOptions, prms.Cancellation)
        {
            this.mFilePaths = prms.FilePaths;
        }

        protected override IEnumerable<PbrTextureCandidate> GetCandidates()
        {
            // ToArray builds the candidates once per call. Duplicate paths give duplicate
            // candidates.
            return mFilePaths.Select(f => CreateCandicate(f)).ToArray();
        }

        private PbrTextureCandidate CreateCandicate(FilePath filePath)
        {
            // The lambda captures the path, so no file is touched until the factory runs.
            return new PbrTextureCandidate(filePath.FileName, () => TextureSource.FromFilePath(filePath));
        }
    }
}
