using Connecter.IO;
using System.Collections.Generic;

namespace Connecter.Model
{
    /// <summary>Substance supported extensions.</summary>
    public static class SubstancesSupportedExtensions
    {
        /// <summary>All Substance supported extensions.</summary>
        public static IEnumerable<string> Extensions
        {
            // A new array is built on every call, so a caller that changes the array it receives
            // does not affect other callers.
            get { return new[] { ".sbsar" }; }
        }

        /// <summary>Checks whether the extension is Substance supported.</summary>
        /// <param name="extension">Extension.</param>
        public static bool Contains(string extension)
        {
            // This is a whole-string match that ignores case. ".SBSAR" matches, while ".sbsar.bak"
            // and "sbsar" do not.
            return StringMatcher.ExactMatchNoCase(extension, ".sbsar");
        }

        /// <summary>Checks whether the extension is Substance supported.</summary>
        /// <param name="extension">Extension.</param>
        public static bool Contains(FileExtension extension)
        {
            // The check is delegated to FileExtension.IsSBSAR instead of comparing against the
            // ".sbsar" constant above.
            return extension.IsSBSAR();
        }
    }
}
