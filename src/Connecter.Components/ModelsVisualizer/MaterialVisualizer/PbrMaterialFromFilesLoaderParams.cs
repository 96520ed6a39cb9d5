/*
 * Groups file paths, material load options and a cancellation token into one object, with
 * read-only public properties set once in the constructor; the path sequence is kept as passed, so
 * a lazy sequence is enumerated only when read.
 */
using System.Collections.Generic;
using System.Threading;
using Connecter.IO;

namespace Connecter.Components.ModelsVisualizer.MaterialVisualizer
{
    internal class PbrMaterialFromFilesLoaderParams
    {
        public IEnumerable<FilePath> FilePaths { get; private set; }

        public MaterialLoadOptions LoadOptions { get; private set; }

        public CancellationToken Cancellation { get; private set; }

        public PbrMaterialFromFilesLoaderParams(IEnumerable<FilePath> filePaths, MaterialLoadOptions loadOptions, CancellationToken cancellation)
        {
            FilePaths = filePaths;
            LoadOptions = loadOptions;
            Cancellation = cancellation;
        }
    }
}
