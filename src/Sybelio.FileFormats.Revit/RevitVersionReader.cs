using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using OpenMcdf;

namespace Sybelio.FileFormats.Revit
{
    /// <summary>
    /// Provides access to the Revit Version from Revit files' OLE data.
    /// </summary>
    internal static class RevitVersionReader
    {
        /// <summary>
        /// The name of the Compound Document Stream which contains the BasicFileInfo
        /// Metadata for a Revit file project/template.
        /// </summary>
        private const string BasicFileInfoStreamName = "BasicFileInfo";

        /// <summary>
        /// Signifies a Revit Build Version
        /// </summary>
        private const string RevitBuildString = "Revit Build: Autodesk Revit";
        
        /// <summary>
        /// Signifies a Revit Architecture Build Version
        /// </summary>
        private const string RevitArchitectureBuildString = "Revit Build: Autodesk Revit Architecture";

        /// <summary>
        /// Reads the version.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>The result containing the version number, if found.</returns>
        public static ReadRevitVersionResult ReadVersion(string filePath)
        {
            var result = ReadRevitVersionResult.WithoutVersion;
            string fileInfo = null;
            using (var compoundFile = RootStorage.OpenRead(filePath))
            {
                compoundFile.TryOpenStream(BasicFileInfoStreamName, out CfbStream cfStream);
                if (cfStream != null)
                {
                    // The NUL characters are stripped so the build string can be matched as plain
                    // text. The same text is also held in a wider encoding whose bytes contain
                    // zeros between characters.
                    fileInfo = Encoding.UTF8.GetString(cfStream.GetData()).Replace("\0", string.Empty);
                }
            }

            if (!string.IsNullOrEmpty(fileInfo))
            {
                string version = null;
                // The shorter prefix is tried first. Because it also matches the start of the
                // Architecture string, the second test runs only when the first finds nothing or
                // has no digits.
                if (TryExtractVersion(RevitBuildString, fileInfo, out version) ||
                    TryExtractVersion(RevitArchitectureBuildString, fileInfo, out version))
                {
                    result = ReadRevitVersionResult.WithVersion(version);
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the version.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>The result containing the version number, if found.</returns>
        public static ReadRevitVersionResult ReadVersion(Stream stream)
        {
            var result = ReadRevitVersionResult.WithoutVersion;
            string data = null;
            CompoundFileReader.OpenCompoundFileForReading(stream, (compoundFile) =>
            {
                compoundFile.TryOpenStream(BasicFileInfoStreamName, out CfbStream cfStream);
                if (cfStream != null)
                {
                    // data is captured by the lambda, and the compound file is closed before it is
                    // parsed below.
                    data = Encoding.UTF8.GetString(cfStream.GetData()).Replace("\0", string.Empty);
                }
            });

            if (!string.IsNullOrEmpty(data))
            {
                string version = null;
                if (TryExtractVersion(RevitBuildString, data, out version) ||
                    TryExtractVersion(RevitArchitectureBuildString, data, out version))
                {
                    result = ReadRevitVersionResult.WithVersion(version);
                }
            }

            return result;
        }

        private static bool TryExtractVersion(string revitBuildString, string data, out string version)
        {
            // The match ignores case, and only the first occurrence counts.
            int indexOfVersionInfo = data.IndexOf(revitBuildString, StringComparison.OrdinalIgnoreCase);
            if (indexOfVersionInfo > -1)
            {
                // Only the prefix plus 10 more characters is kept, clamped at the end of the data.
                // For "Revit Build: Autodesk Revit 2019 ..." the window takes " 2019 (x64" and the
                // regex returns "2019".
                string versionString = data.Substring(indexOfVersionInfo, Math.Min(revitBuildString.Length + 10, data.Length - indexOfVersionInfo));

                var matches = Regex.Match(versionString, @"(\d+)");
                if(matches.Success)
                {
                    // The first run of digits wins. If the window holds no digits, this build
                    // string is treated as absent.
                    version = matches.Result("$1");
                    return true;
                }
            }
            version = null;
            return false;
        }
    }
}
