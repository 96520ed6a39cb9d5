/*
 * Carries what packaging a studio produced: the manifest, the package and manifest file paths, the
 * package root directory and any warnings, all fixed at construction.
 */
namespace Connecter.Components.GeneratePreviewsWithStudios {
    using System.Collections.Generic;
    using System.Linq.Expressions;

    using Connecter.IO;

    public class PackageStudioResult {

        public PreviewStudioManifest Manifest { get; private set; }

        public FilePath PackageFilePath { get; private set; }

        public FilePath ManifestFilePath { get; private set; }

        public DirectoryPath PackageRootDirectoryPath { get; private set; }

        public IEnumerable<string> Warnings { get; private set; }

        /// <summary>
        /// Arguments are stored as given, with no null checks.
        /// </summary>
        public PackageStudioResult(PreviewStudioManifest manifest, FilePath packageFilePath, FilePath manifestFilePath, DirectoryPath packageRootDirectoryPath, IEnumerable<string> warnings) {
            this.Manifest = manifest;
            this.PackageFilePath = packageFilePath;
            this.Warnings = warnings;
            this.ManifestFilePath = manifestFilePath;
            this.PackageRootDirectoryPath = packageRootDirectoryPath;
        }

    }

}
