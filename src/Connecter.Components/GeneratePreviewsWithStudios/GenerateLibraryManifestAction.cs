using Connecter.IO;
using sybelio.IO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    /// <summary>
    /// Generates the manifest of our library
    /// </summary>
    internal class GenerateLibraryManifestAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly StudiosWebRepository mStudiosWebRepository;
        private readonly GenerateLibraryManifestActionParams mParams;

        /// <summary>
        /// Dest directory path
        /// </summary>
        public DirectoryPath DestDirectoryPath { get { return mParams.DestDirectoryPath; } }

        /// <summary>
        /// Constructor
        /// </summary>
        public GenerateLibraryManifestAction(IFileSystem fileSystem,
            StudiosWebRepository studiosWebRepository,
            GenerateLibraryManifestActionParams prms)
        {
            mFileSystem = fileSystem;
            mStudiosWebRepository = studiosWebRepository;
            mParams = prms;
        }

        /// <summary>
        /// Generates the library manifest
        /// </summary>
        public async Task ExecuteAsync()
        {
            // Get previously downloaded studios
            IEnumerable<PreviewStudioManifestForWebLibrary> previouslyDownloadedStudios = await mStudiosWebRepository.GetStudiosAsync(CancellationToken.None).ConfigureAwait(false);
            // CancellationToken.None means this fetch cannot be aborted. The online entries come
            // first and the local manifests are appended after them in enumeration order, without
            // comparing Guids.
            List<PreviewStudioManifestForWebLibrary> allStudios = previouslyDownloadedStudios.ToList();

            // Enumerate all .json manifest files
            foreach (FilePath filepath in mFileSystem.EnumerateFilePaths(DestDirectoryPath, "*.json", SearchOption.TopDirectoryOnly))
            {
                // Skip the library manifest written by a previous run
                if (string.Equals(filepath.ToString(), DestDirectoryPath.GetFilePath("studio_library.json").ToString(), StringComparison.OrdinalIgnoreCase))
                    continue;

                // Get the existing manifest
                byte[] studioManifestData = mFileSystem.ReadFileBytes(filepath);
                // Only top-level files matching *.json other than the library manifest are read,
                // and each one is expected to deserialize as a PreviewStudioManifest.
                PreviewStudioManifest studioManifest = JSONSerializer.Instance.DeserializeFromBytes<PreviewStudioManifest>(studioManifestData);

                // Modify the manifest info
                PreviewStudioManifestForWebLibrary studio = PreviewStudioManifestForWebLibrary.ForGoogleStorage(studioManifest);

                // Add as new studio
                allStudios.Add(studio);
            }

            // Save it out            
            StudioManifest manifest = new StudioManifest()
            {
                Studios = allStudios.ToArray()
            };
            // Indented formatting keeps the written manifest readable.
            byte[] manifestData = JSONSerializer.Instance.SerializeToBytes(manifest, Formatting.Indented);
            // The output name is fixed, so each run targets the same file in the same directory
            // that was scanned above.
            FilePath manifestDestFilePath = DestDirectoryPath.GetFilePath("studio_library.json");
            mFileSystem.WriteDataToFile(manifestDestFilePath, manifestData);
        }
    }
}
