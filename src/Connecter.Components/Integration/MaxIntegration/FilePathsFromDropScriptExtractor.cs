using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using sybelio.IO;

namespace Connecter.Components.Integration.MaxIntegration
{
    /// <summary>
    /// Reads back the files a 3ds Max drop script (DropScriptFactory) drops. Joined from the stale
    /// 009 MaxIntegrationManager's GetFilePathsFromDropScript.
    /// </summary>
    internal static class FilePathsFromDropScriptExtractor
    {
        // Matches the fArr = #( ... ) line; each quoted path is a capture of the FilePaths group.
        private const string DropScriptFilePathsMatchPattern = @"local\s+fArr\s+=\s+#\s*" +
                                                               @"\(\s*(""\s*(?<FilePaths>[^""]*)\s*""\s*,?\s*)*\)\s*";

        /// <summary>
        /// Null when the script cannot be read (logged).
        /// </summary>
        public static IEnumerable<string> GetFilePathsFromDropScript(IFileSystem fileSystem, string dropScriptFullPath)
        {
            try
            {
                return GetFilePathsFromDropScriptText(fileSystem.ReadTextFromFile(dropScriptFullPath));
            }
            catch (Exception ex)
            {
                sybelio.Diagnostics.Log.Error(ex, "Error while reading .ds file!");
            }
            return null;
        }

        /// <summary>
        /// Empty when the text holds no file list.
        /// </summary>
        public static List<string> GetFilePathsFromDropScriptText(string dropScriptContent)
        {
            var filesPaths = new List<string>();
            var match = Regex.Match(dropScriptContent, DropScriptFilePathsMatchPattern, RegexOptions.Singleline);
            if (match.Success)
            {
                foreach (Capture filePathCapture in match.Groups["FilePaths"].Captures)
                {
                    // Doubled backslashes in the script literal are turned back into single ones.
                    filesPaths.Add(filePathCapture.Value.Replace(@"\\", @"\"));
                }
            }
            return filesPaths;
        }
    }
}
