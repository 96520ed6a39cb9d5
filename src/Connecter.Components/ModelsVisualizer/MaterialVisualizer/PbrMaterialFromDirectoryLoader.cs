/*
 * Lists every file directly inside one folder and turns each into a lazily loaded PBR texture
 * candidate for the shared loader base class. GetCandidates enumerates the folder once and
 * snapshots the result, so later changes to the folder are not seen. Each candidate keeps only the
 * file name and a delegate that builds a TextureSource from the full path when it is invoked.
 * Subfolders are not searched, and the "*" pattern lets every file through, whatever its
 * extension.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Connecter.Components.ModelsVisualizer.PBR;
using Connecter.IO;
using Connecter.Model;
using sybelio.IO;

namespace Connecter.Components.ModelsVisualizer.MaterialVisualizer
{
    class PbrMaterialFromDirectoryLoader : PbrMaterialLoaderBase
    {
        /// <summary>
        /// Injected file system used for the folder listing.
        /// </summary>
        private readonly IFileSystem mFileSystem;
        private readonly DirectoryPath mDirectoryPath;

        public PbrMaterialFromDirectoryLoader(IFileSystem fileSystem, IPreviewsGenerator previewsGenerator, IDefaultTextureProvider defaultTextureProvider, PbrMaterialFromDirectoryLoaderParams prms)
            : base(previewsGenerator, defaultTextureProvider, prms.LoadOptions, prms.Cancellation)
        {
            mFileSystem = fileSystem;
            mDirectoryPath = prms.DirectoryPath;
        }

        /// <summary>
        /// ToArray materialises the listing so that repeated enumeration of the result does not
        /// query the file system again.
        /// </summary>
        protected override IEnumerable<PbrTextureCandidate> GetCandidates()
        {
            var filePaths = mFileSystem.EnumerateFileInfos(mDirectoryPath.FullPath, "*", SearchOption.TopDirectoryOnly);
           return filePaths.Select(f => CreateCandidate(f)).ToArray();
        }

        private PbrTextureCandidate CreateCandidate(IFileInfo fileInfo)
        {
            var filePath = fileInfo.FullName.ToFilePath();
            // The texture source is created only when the delegate runs, so the file must still
            // exist at that point.
            return new PbrTextureCandidate(filePath.FileName, () => { return TextureSource.FromFilePath(filePath); });
        }   
    }

    /// <summary>
    /// Immutable bundle of the folder, load options and cancellation token passed to the loader's
    /// constructor.
    /// </summary>
    class PbrMaterialFromDirectoryLoaderParams
    {
        public DirectoryPath DirectoryPath { get; private set; }

        public MaterialLoadOptions LoadOptions { get; private set; }

        public System.Threading.CancellationToken Cancellation { get; private set; }

        public PbrMaterialFromDirectoryLoaderParams(DirectoryPath directoryPath, MaterialLoadOptions loadOptions, System.Threading.CancellationToken cancellation)
        {
            DirectoryPath = directoryPath;
            LoadOptions = loadOptions;
            Cancellation = cancellation;
        }
    }
}
