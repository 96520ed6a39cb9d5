using Connecter.IO;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model
{
    /// <summary>All model visualizer supported extensions.</summary>
    public static class ModelVisualizerSupportedExtensions
    {
        /// <summary>Gets all supported extensions.</summary>
        public static IEnumerable<FileExtension> GetAllSupportedExtensions()
        {
            // Union drops repeated entries using FileExtension's own equality, and ToArray takes a
            // snapshot. The result is fixed when the call returns and later enumerations do not
            // re-run the query.
            return AssimpSupportedExtensions.Extensions.ToFileExtensions().Union(new[] { FileExtensions.SBSAR }).ToArray();
        }

        /// <summary>Checks whether the extension is supported by any of the model visualizers.</summary>
        /// <param name="extension">Extension.</param>
        public static bool Contains(string extension)
        {
            // It is enough for either visualizer to accept the extension. The Assimp lookup
            // ignores case, and the Substance check also matches without regard to case.
            return AssimpSupportedExtensions.Contains(extension) || SubstancesSupportedExtensions.Contains(extension);
        }

        /// <summary>Checks whether the extension is supported by any of the model visualizers.</summary>
        /// <param name="extension">Extension.</param>
        public static bool Contains(FileExtension extension)
        {
            // Assimp is checked against the raw string Value. The Substance side uses the
            // FileExtension overload.
            return AssimpSupportedExtensions.Contains(extension.Value) || SubstancesSupportedExtensions.Contains(extension);
        }
    }
}
